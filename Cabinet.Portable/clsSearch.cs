/*
 * Runs a search by sending the SearchInputModel as the body member SearchInput to
 * "Search"/"DoSearch" and returning the SearchResultModel task.
 */
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models.Search;

namespace Cabinet.Portable
{
    public class clsSearch
    {
        public Task<SearchModel.SearchResultModel> DoSearchAsync(string url, string token, CancellationToken ct, SearchModel.SearchInputModel SearchInput)
            => clsCabinetCommon.PostAsync<SearchModel.SearchResultModel>(url, token, ct, "Search", "DoSearch", new { SearchInput });
    }
}
