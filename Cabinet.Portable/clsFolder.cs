/*
 * Wraps the server's folder calls. Each method is one forward to clsCabinetCommon.PostAsync under
 * "Folder". The anonymous body takes its member names from the parameter names, so renaming a
 * parameter also renames what is sent.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsFolder
    {
        /// <summary>Criteria "cmd:like:contains:text" or "cmd:like:startswith:text"; PageNumber from 1.</summary>
        public Task<List<FolderModel>> GetFoldersAsync(string url, string token, CancellationToken ct, int CabinetID, string Criteria, int PageNumber, int PageSize, int SortIndexID, FolderSortOn SortOn)
            => clsCabinetCommon.PostAsync<List<FolderModel>>(url, token, ct, "Folder", "GetFolders", new { CabinetID, Criteria, PageNumber, PageSize, SortIndexID, SortOn });

        /// <summary>
        /// GetFolderAsync and GetFolderInfoAsync send the same body, CabinetID and FolderID. They
        /// differ only in the action name and the result type.
        /// </summary>
        public Task<FolderModel> GetFolderAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID)
            => clsCabinetCommon.PostAsync<FolderModel>(url, token, ct, "Folder", "GetFolder", new { CabinetID, FolderID });

        public Task<FolderInfoModel> GetFolderInfoAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID)
            => clsCabinetCommon.PostAsync<FolderInfoModel>(url, token, ct, "Folder", "GetFolderInfo", new { CabinetID, FolderID });

        /// <summary>The folder classes on which the user holds <paramref name="Right"/>.</summary>
        public Task<FolderSensitivityModel[]> GetFolderClassesAsync(string url, string token, CancellationToken ct, int CabinetID, enumRights Right)
            => clsCabinetCommon.PostAsync<FolderSensitivityModel[]>(url, token, ct, "Folder", "GetFolderClasses", new { CabinetID, Right });

        /// <summary>
        /// The FolderAction value goes in the body as the member Action, and the answer is read as
        /// a bool.
        /// </summary>
        public Task<bool> FolderActionCheckAsync(string url, string token, CancellationToken ct, int CabinetID, int FolderID, FolderAction Action)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Folder", "FolderActionCheck", new { CabinetID, FolderID, Action });

        /// <summary>Returns the new FolderID.</summary>
        public Task<int> AddFolderAsync(string url, string token, CancellationToken ct, FolderCreateEditModel Folder)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Folder", "AddFolder", new { Folder });

        /// <summary>
        /// This sends the same FolderCreateEditModel shape as AddFolderAsync, but the answer is
        /// read as a bool, not as a new ID.
        /// </summary>
        public Task<bool> EditFolderAsync(string url, string token, CancellationToken ct, FolderCreateEditModel Folder)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Folder", "EditFolder", new { Folder });
    }
}
