/*
 * Shows a folder's extended details as a list of label and value rows. Callers set CabinetMdl and
 * Folder, then call LoadFolderMoreInformation. That method reuses the folder info cached
 * statically on FolderInformationPage, or fetches it from the server with App.ServerURL and
 * App.Token and caches it. It then builds rows from the first FolderExtraInfo entry and binds them
 * to lstFolderMoreInformation. On Android in split view, the constructor shows a custom navigation
 * bar and loading scrolls back to the first row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxbeLio.Common;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System.Threading;


namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderMoreInformationPage : ContentPage
    {
        // Public Variables
        public CabinetModel CabinetMdl;
        /// <summary>
        /// Compared with FolderInformationPage.CachedFolder to decide whether the cached info
        /// belongs to this folder or must be fetched again.
        /// </summary>
        public FolderViewModel Folder;

        // Default constructor
        public FolderMoreInformationPage()
        {
            InitializeComponent();

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            // Runs after InitializeComponent because MyNavBar only exists once the XAML has been
            // loaded.
            AddCustomToolBar();
        }

        // Finalizer
        ~FolderMoreInformationPage()
        {
        }

        // Method to add custom tool bar
        private void AddCustomToolBar()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android in split view gets the custom bar, with this page set as its
                // parent.
                if (App.IsSplitView)
                {
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                }
            }
        }

        // Load Page Info
        public async void LoadFolderMoreInformation()
        {
            // The method is async void, so callers cannot await it or see failures. Any exception,
            // such as CabinetMdl or Folder still being null, is swallowed, and the list keeps its
            // earlier rows.
            try
            {
                // The cache is a static on FolderInformationPage. This page fetches only when it
                // is null or holds another folder, and otherwise shows whatever is cached as is.
                if (FolderInformationPage.CachedFolderInfo == null || FolderInformationPage.CachedFolder != this.Folder)
                {
                    clsFolder objFolder = new clsFolder();
                    // The default token means the request cannot be cancelled.
                    FolderInformationPage.CachedFolderInfo = await objFolder.GetFolderInfoAsync(App.ServerURL, App.Token, default(CancellationToken), CabinetMdl.CabinetID, this.Folder.FolderID);
                    // Set only after the await succeeds, so a failed fetch leaves the previous
                    // cache pair untouched.
                    FolderInformationPage.CachedFolder = this.Folder;
                }

                // Only the first entry is shown. An empty array throws here and is caught, so
                // nothing is bound.
                FolderInfoModel.FolderExtraInfoModel FolderExtraInfo = FolderInformationPage.CachedFolderInfo.FolderExtraInfo[0];

                List<CommonTwoItemModel> lstFolderMoreInformationItems = new List<CommonTwoItemModel>();

                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Repository Name:", DataValue1 = FolderExtraInfo.RepositoryName });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Cabinet Name:", DataValue1 = FolderExtraInfo.CabinetName });
                // The "d" short date pattern follows the current culture.
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Content Changed:", DataValue1 = FolderExtraInfo.ContentChanged.ToString("d") });
                // Unlike the dates, the count uses invariant grouping, so 12345 shows as "12,345"
                // on every device.
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Document Count:", DataValue1 = FolderExtraInfo.DocumentCount.ToString("N0", CultureInfo.InvariantCulture) });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Created By:", DataValue1 = FolderExtraInfo.CreatedBy });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Created On:", DataValue1 = FolderExtraInfo.CreatedOn.ToString("d") });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Updated By:", DataValue1 = FolderExtraInfo.UpdatedBy });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Updated On:", DataValue1 = FolderExtraInfo.UpdatedOn.ToString("d") });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Locked By:", DataValue1 = FolderExtraInfo.LockedBy });

                // A lock date is shown only when StatusID is Locked. Any other status shows "Not
                // Locked" instead of LockedOn.
                if (FolderExtraInfo.StatusID == (int)Enumerations.Status.Locked)
                {
                    lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Locked On:", DataValue1 = FolderExtraInfo.LockedOn.ToString("d") });
                }
                else
                {
                    lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Locked On:", DataValue1 = "Not Locked" });
                }

                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Folder Access:", DataValue1 = FolderExtraInfo.FolderAccess });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Transfer Access:", DataValue1 = FolderExtraInfo.TransferAccess });
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Sensitivity:", DataValue1 = FolderExtraInfo.SecurityName });
                // Joins status and user name, for example "Active (admin)".
                lstFolderMoreInformationItems.Add(new CommonTwoItemModel { DataName = "Status:", DataValue1 = $"{FolderExtraInfo.CurrentStatus} ({FolderExtraInfo.StatusUserName})" });

                // Assigning a new list replaces all rows in a single step.
                lstFolderMoreInformation.ItemsSource = lstFolderMoreInformationItems;

                // Need to force scrolling due to bug with SplitView control
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (lstFolderMoreInformationItems != null && lstFolderMoreInformationItems.Count > 0)
                    {
                        // Jumps without animation to the first row.
                        this.lstFolderMoreInformation.ScrollTo(lstFolderMoreInformationItems[0], ScrollToPosition.Start, false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
