/*
 * Holds one fixed user-facing message for when the network is unavailable.
 */
namespace Galtarix.SellaLixMobile.Common
{
    public static class Globals
    {
        public static string NetworkErrorMessage => "The network is not available. Please, try again later.";
    }
}
