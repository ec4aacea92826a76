/*
 * Fetches the extension list and the manager list through clsCabinetCommon.PostAsync under
 * "Managers", each with an empty body.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsManagers
    {
        /// <summary>
        /// Both calls pass CancellationToken.None, so a caller can never cancel them.
        /// </summary>
        public Task<List<ExtensionModel>> GetExtensionsAsync(string url, string token)
            => clsCabinetCommon.PostAsync<List<ExtensionModel>>(url, token, CancellationToken.None, "Managers", "GetExtensions", new { });

        public Task<List<ManagerModel>> GetManagersAsync(string url, string token)
            => clsCabinetCommon.PostAsync<List<ManagerModel>>(url, token, CancellationToken.None, "Managers", "GetManagers", new { });
    }
}
