/*
 * Fetches a cabinet's tabs by posting its CabinetID to the server's Tab service GetTabs call
 * through clsCabinetCommon.
 */
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    /// <summary>
    /// Holds no state; each call takes the server address and session token itself.
    /// </summary>
    public class clsTab
    {
        /// <summary>The cabinet's tabs, with the "All" tab last.</summary>
        public Task<TabModel[]> GetTabsAsync(string url, string token, CancellationToken ct, int CabinetID)
            => clsCabinetCommon.PostAsync<TabModel[]>(url, token, ct, "Tab", "GetTabs", new { CabinetID });
    }
}
