using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsSession
    {
        /// <summary>Signs in. A rejected sign-in does not throw: Token is "LoginFailed" and Info the reason.</summary>
        public Task<SessionModel> LoginAsync(string url, CancellationToken ct, string user, string pwd, string connectTo, string unknown)
            => clsCabinetCommon.PostAsync<SessionModel>(url, null, ct, "Session", "Login", new { user, pwd, connectTo, unknown });

        public Task LogoutAsync(string url, string token)
            => clsCabinetCommon.PostAsync<object>(url, token, CancellationToken.None, "Session", "Logout", new { });
    }
}
