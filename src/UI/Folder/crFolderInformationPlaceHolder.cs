/*
 * Builds a page with its navigation bar hidden, whose binding context holds the cabinet, folder
 * and startup-page choice passed to the constructor.
 */
using Cabinet.Portable.Models;
using Xamarin.Forms;
using IxbeLio.ViewModels;

namespace IxbeLio.UI.Folder
{
    public class crFolderInformationPlaceHolder : ContentPage
    {
        public crFolderInformationPlaceHolder(CabinetModel CabinetMdl, FolderViewModel Folder, FolderInformationPage.StartInfoPage StartupPage)
        {
            var FIBC = new FolderInformationBindingContext();
            FIBC.CabinetMdl = CabinetMdl;
            FIBC.Folder = Folder;
            FIBC.StartupPage = StartupPage;
            BindingContext = FIBC;
            NavigationPage.SetHasNavigationBar(this, false);
         }

        /// <summary>
        /// Stores the three constructor arguments as public fields, with no checks, so null
        /// arguments stay null.
        /// </summary>
        public class FolderInformationBindingContext
        {
            public CabinetModel CabinetMdl;
            public FolderViewModel Folder;
            public FolderInformationPage.StartInfoPage StartupPage;
        }
    }
}
