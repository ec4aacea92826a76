/*
 * Wraps the server's favorites calls. Each method passes the URL, token, cancellation token,
 * "Favorites" with an action name, and an anonymous body to clsCabinetCommon.PostAsync, then
 * returns that task unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsFavorites
    {
        public Task<List<FavoriteModel>> GetFavoritesAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<FavoriteModel>>(url, token, ct, "Favorites", "GetFavorites", new { });

        /// <summary>Returns the new favorite ID.</summary>
        public Task<int> AddFavoriteAsync(string url, string token, CancellationToken ct, FavoriteModel Favorite)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Favorites", "AddFavorite", new { Favorite });

        /// <summary>
        /// This method is typed as a plain Task, so callers can await it but never see the object
        /// PostAsync answers.
        /// </summary>
        public Task RemoveFavoriteAsync(string url, string token, CancellationToken ct, int FavoriteID)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Favorites", "RemoveFavorite", new { FavoriteID });
    }
}
