/*
 * Contract for switching the app's main pages: showing each section, reacting to login, re-login
 * and logout, replacing the detail page and toggling the master menu.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxbeLio
{
    public interface ILoginManager
    {
        void ShowCabinetPage();
        void ShowSearchPage();
        void ShowWorkflowPage();
        void ShowDocumentTrayPage();
        void ShowCheckoutPage();
        Task LoginOk();
        void ReLoginOk();
        void Logout();
        void SetDetailsPage(Page PageRef, bool WrapInNavigationPage = true);
        void ToggleMasterPageIsPresented();
    }
}
