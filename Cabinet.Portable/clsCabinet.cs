/*
 * Wraps the repository and cabinet calls. Each method posts to the Cabinet area through
 * clsCabinetCommon.PostAsync and returns the deserialized reply, so failures arrive as exceptions
 * and an Unauthorized reply also raises InvalidTokenEvent. Parameter names become JSON keys
 * because anonymous objects capture them; for example, RepositoryID 3 is sent as
 * {"RepositoryID":3}.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsCabinet
    {
        public Task<List<RepositoryModel>> GetRepositoriesAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<RepositoryModel>>(url, token, ct, "Cabinet", "GetRepositories", new { });

        public Task<List<CabinetModel>> GetCabinetsAsync(string url, string token, CancellationToken ct, int RepositoryID)
            => clsCabinetCommon.PostAsync<List<CabinetModel>>(url, token, ct, "Cabinet", "GetCabinets", new { RepositoryID });

        public Task<CabinetModel> GetCabinetAsync(string url, string token, CancellationToken ct, int CabinetID)
            => clsCabinetCommon.PostAsync<CabinetModel>(url, token, ct, "Cabinet", "GetCabinet", new { CabinetID });
    }
}
