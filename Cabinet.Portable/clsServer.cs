/*
 * Reads server-wide values as text through clsCabinetCommon.PostAsync under "Server".
 */
using System.Threading;
using System.Threading.Tasks;

namespace Cabinet.Portable
{
    /// <summary>
    /// GetServerVersionAsync passes null in the token position and so takes no token parameter.
    /// </summary>
    public class clsServer
    {
        /// <summary>Needs no sign-in.</summary>
        public Task<string> GetServerVersionAsync(string url, CancellationToken ct)
            => clsCabinetCommon.PostAsync<string>(url, null, ct, "Server", "GetServerVersion", new { });

        /// <summary>"APIVersion|WebVersion|...".</summary>
        public Task<string> GetAllServerSettingsAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<string>(url, token, ct, "Server", "GetAllServerSettings", new { });
    }
}
