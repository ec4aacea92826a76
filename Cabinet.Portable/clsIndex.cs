/*
 * Wraps the server's index calls. Every method sends only CabinetID under "Index" through
 * clsCabinetCommon.PostAsync and returns the task typed to the expected answer.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsIndex
    {
        /// <summary>
        /// The action text "GetIndicies" is passed exactly as written, so changing its spelling
        /// changes the call that is made.
        /// </summary>
        public Task<List<IndiciesModel>> GetIndiciesAsync(string url, string token, CancellationToken ct, int CabinetID)
            => clsCabinetCommon.PostAsync<List<IndiciesModel>>(url, token, ct, "Index", "GetIndicies", new { CabinetID });

        /// <summary>Every pick-list entry of every index of the cabinet.</summary>
        public Task<List<IndexPickListItemModel>> GetIndexPickFromListAsync(string url, string token, CancellationToken ct, int CabinetID)
            => clsCabinetCommon.PostAsync<List<IndexPickListItemModel>>(url, token, ct, "Index", "GetIndexPickFromList", new { CabinetID });

        /// <summary>
        /// The answer is one bool for the whole cabinet, not one per index.
        /// </summary>
        public Task<bool> IsIndexDisplayOverriddenAsync(string url, string token, CancellationToken ct, int CabinetID)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Index", "IsIndexDisplayOverridden", new { CabinetID });
    }
}
