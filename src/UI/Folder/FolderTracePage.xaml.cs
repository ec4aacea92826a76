/*
 * Shows a folder's trace entries in a list, or a "no info" label when there are none. Callers set
 * CabinetMdl and Folder, then call LoadFolderTrace, which reads folder details from the static
 * cache shared with FolderInformationPage and fills that cache from the server when it holds
 * another folder or nothing.
 */
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System;
using System.Threading;
using Xamarin.Forms;

namespace IxbeLio.UI.Folder
{
    public partial class FolderTracePage : ContentPage
    {
        public CabinetModel CabinetMdl = null;
        public ViewModels.FolderViewModel Folder = null;

        public FolderTracePage()
        {
            this.InitializeComponent();

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];//page style

            AddCustomToolBar();
        }

        ~FolderTracePage()
        {
        }

        private void AddCustomToolBar()
        {
            // The custom navigation bar is shown only on Android when the app runs in split view;
            // elsewhere it keeps its default visibility.
            if (Device.RuntimePlatform == Device.Android && App.IsSplitView)
            {
                //create our custom toolbar
                MyNavBar.ParentPage = this;
                MyNavBar.IsVisible = true;
            }
        }

        /// <summary>
        /// Being async void, callers cannot await it, so the list fills in after the call returns.
        /// </summary>
        public async void LoadFolderTrace()
        {
            try
            {
                // Reuses folder details cached by FolderInformationPage; fetches from the server
                // only when nothing, or another folder, is cached.
                if (FolderInformationPage.CachedFolderInfo == null || FolderInformationPage.CachedFolder != Folder)
                {
                    // Both CabinetMdl and Folder must be set before this runs, since their IDs
                    // select what the server returns.
                    FolderInformationPage.CachedFolderInfo = await new clsFolder().GetFolderInfoAsync(App.ServerURL, App.Token, CancellationToken.None, CabinetMdl.CabinetID, Folder.FolderID);//first folder, load it
                    // Recording the folder with its info lets a later call for the same folder
                    // skip the server request.
                    FolderInformationPage.CachedFolder = Folder;
                }

                #region folder Trace info
                // An empty trace shows the label and hides the list, so exactly one of the two is
                // visible.
                if (FolderInformationPage.CachedFolderInfo.FolderTrace.Count == 0)
                {
                    lblNoInfoFound.IsVisible = true;
                    lstFolderTraceInfo.IsVisible = false;
                }
                else
                {
                    lblNoInfoFound.IsVisible = false;
                    lstFolderTraceInfo.IsVisible = true;
                    lstFolderTraceInfo.ItemsSource = FolderInformationPage.CachedFolderInfo.FolderTrace;

                    //scroll to 1st item in android
                    if (Device.RuntimePlatform == Device.Android && FolderInformationPage.CachedFolderInfo.FolderTrace != null && FolderInformationPage.CachedFolderInfo.FolderTrace.Count > 0)
                    {
                        // Positions the first trace entry at the end of the visible area, without
                        // animation.
                        this.lstFolderTraceInfo.ScrollTo(FolderInformationPage.CachedFolderInfo.FolderTrace[0], ScrollToPosition.End, false);
                    }
                }
                #endregion
            }
            catch (Exception)
            {

            }
        }
    }
}
