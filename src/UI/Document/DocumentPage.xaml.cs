/*
 * Shows the documents of one folder, or the child documents of one document when a document ID is
 * passed in, in a list that pull-to-refresh, search and scrolling load page by page from the
 * server. Every server result is converted to a DocumentViewModel and added to one
 * ObservableCollection bound to lstDocuments. SetupViewForFirstSearch clears that collection and
 * resets the paging counters, then DoSearch fetches the next page. Global events and
 * MessagingCenter messages add rows, change checkout status and open documents, pages or menus.
 * Handlers are attached on each appearance and removed on each disappearance. All server calls
 * share a single CancellationTokenSource, which the tap-out overlay cancels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Document;
using IxbeLio.Common;
using IxbeLio.Helpers;
using IxbeLio.SharedUI;
using IxbeLio.UI.DocumentTray;
using IxbeLio.UI.Folder;
using IxbeLio.UI.Templates;
using IxbeLio.UI.Workflow;
using IxbeLio.ViewModels;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    public partial class DocumentPage : ContentPage
    {
        #region Constructor & Loaded Events
        /// <summary>
        /// Set by whoever creates the page and handed on to child pages and to SharedDocLoader.
        /// ShowPageInDetails uses it to put a page in the details pane, and does nothing while it
        /// is null.
        /// </summary>
        public ILoginManager iml;
        /// <summary>
        /// 0 means folder mode. A positive value lists the child documents of that document. It
        /// then hides the search box, the results label and the Settings toolbar item, and
        /// scrolling loads no further pages.
        /// </summary>
        private int DocumentIDForAttachments;
        /// <summary>
        /// Breadcrumb text used only in attachments mode, in place of the folder's
        /// DisplaySortIndex.
        /// </summary>
        private string DocumentTitleForParentDocument;
        private ToolbarItem mnuItmMenu;
        private ToolbarItem mnuItmSettings;
        private List<DocumentViewModel> AddedDocumentsQueue;

        /// <summary>
        /// One source shared by every server request on this page. Each new request disposes and
        /// replaces it, so ViewTapOut_TapOutRequested can only cancel the most recent request.
        /// </summary>
        private CancellationTokenSource CancelSource;
        private FolderViewModel CurrentFolder;
        /// <summary>
        /// Gate for lstDocuments_ItemAppearing: while true, reaching the last row requests no page.
        /// A reset, a load-more message and the hamburger menu set it. The end of DoSearch and
        /// OnAppearing clear it.
        /// </summary>
        private bool isLoading;
        /// <summary>
        /// Lets DoSearch make its first request after a reset, when the row count and the total are
        /// both 0 and the count check alone would skip it.
        /// </summary>
        private bool isFirstSearch;
        /// <summary>
        /// Number of pages received since the last reset. The next request asks for this number
        /// plus 1.
        /// </summary>
        private int LastLoadedPage;
        /// <summary>
        /// Taken from the first row's TotalDocumentCount. DoSearch asks for no more pages once the
        /// row count reaches it.
        /// </summary>
        private int TotalDocumentsFromSearchResults;
        /// <summary>
        /// The single collection bound as ItemsSource. It is created once and afterwards only
        /// cleared, so the list's binding never has to be replaced.
        /// </summary>
        private ObservableCollection<DocumentViewModel> dvms;
        /// <summary>
        /// Tabs of the cabinet, fetched by the first call to GetTabNameFromID and then reused. It
        /// goes back to null after a failed fetch, so the next call fetches again.
        /// </summary>
        private List<TabViewModel> ListOfTabViewModels;

        /// <summary>
        /// With the default arguments the page lists the folder itself. A positive
        /// DocumentIDForAttachments switches to the children of that document, with the given title
        /// as breadcrumb.
        /// </summary>
        public DocumentPage(FolderViewModel CurrentFolder, int DocumentIDForAttachments = 0, string DocumentTitleForParentDocument = "")
        {
            InitializeComponent();

            // The style is applied first, so the list below copies the background colour that the
            // style gives the page.
            this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
            lstDocuments.BackgroundColor = this.BackgroundColor;
            // These global events are subscribed here rather than in OnAppearing, so a hidden page
            // still receives them. Only Dispose removes them.
            GlobalEvents.DocumentCheckOutActionEvent += GlobalEvents_DocumentCheckOutActionEvent;
            GlobalEvents.DocumentAddedEvent += GlobalEvents_DocumentAddedEvent;
            GlobalEvents.DocumentsAddedEvent += GlobalEvents_DocumentsAddedEvent;
            // Pull-to-refresh resets the list and reloads page 1. IsRefreshing is cleared at once
            // because the reset is only queued on the main thread; DoSearch then shows the
            // "Loading." overlay while it fetches.
            lstDocuments.RefreshCommand = new Command(() =>
            {
                DoInitalSearch();
                lstDocuments.IsRefreshing = false;
            });
            this.DocumentIDForAttachments = DocumentIDForAttachments;
            this.DocumentTitleForParentDocument = DocumentTitleForParentDocument;
            if (this.DocumentIDForAttachments > 0)
            {
                txtSearch.IsVisible = false;
                lblResultsInformation.IsVisible = false;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));

                // Only show the menu for the master page if the app is a tablet and device type is ANDROID.
                if (App.IsSplitView)
                {
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                }
            }

            // The splitter column is 1 unit wide only on iOS in split view. Everywhere else it
            // collapses and the nav bar padding is removed.
            if (App.IsSplitView && Device.RuntimePlatform == Device.iOS)
            {
                grdColumnSpliter.Width = 1;
            }
            else
            {
                grdColumnSpliter.Width = 0;
                MyNavBar.Padding = new Thickness(0);
            }

            // CurrentFolder must be assigned before the three calls below, because all of them
            // read it.
            this.CurrentFolder = CurrentFolder;
            SetBreadCrumbs();
            SetMenuItems();
            // The first load starts at construction. The reset and the request run later, on the
            // main thread.
            SetupViewForFirstSearch(true);
        }

        ~DocumentPage()
        {

        }
        /// <summary>
        /// Both items go in the secondary toolbar, and Settings is added only in folder mode. Their
        /// click handlers are attached in AddRemoveEventHandlers on every appearance. The items
        /// must therefore already exist: a null item there would throw, and the catch would swallow
        /// it, skipping the remaining subscriptions.
        /// </summary>
        private void SetMenuItems()
        {
            // Hamburger main menu item
            mnuItmMenu = new ToolbarItem
            {
                Text = "Menu",
                IconImageSource = ImageSource.FromFile("menu.png"),
            };
            mnuItmMenu.Priority = 1;
            mnuItmMenu.Order = ToolbarItemOrder.Secondary;
            mnuItmSettings = new ToolbarItem
            {
                Text = "Settings",
                IconImageSource = ImageSource.FromFile("settings.png"),
            };
            mnuItmSettings.Priority = 0;
            mnuItmSettings.Order = ToolbarItemOrder.Secondary;

            ToolbarItems.Add(mnuItmMenu);
            if (DocumentIDForAttachments == 0)
            {
                ToolbarItems.Add(mnuItmSettings);
            }
        }

        /// <summary>
        /// Keeps a row's BookmarkID in step with a favorite that was added or removed. The Favorite
        /// action in DisplayActionsMenu adds when BookmarkID is 0 and removes otherwise. A removal
        /// reports ID 0, so the row goes back to the "add" state.
        /// </summary>
        public void FavoriteToggled(FavoriteViewModel Favorite)
        {
            try
            {
                // Favorites of other kinds, and a page with no list bound yet, are ignored.
                if (Favorite.TypeOfFavorite == FavoriteViewModel.FavoriteType.Document)
                {
                    if (lstDocuments.ItemsSource != null)
                    {
                        //Find the document that the user toggled on and off since they can only toggle one at a time.
                        var doc = (lstDocuments.ItemsSource as ObservableCollection<DocumentViewModel>).FirstOrDefault(i => i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID && i.DocumentID == Favorite.DocumentID);
                        if (doc != null)
                        {
                            doc.BookmarkID = Favorite.ID;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // don't display this error.
            }
        }
        #endregion
        #region Events

        #region NavBar & Loaded Events
        /// <summary>
        /// Opens the settings modally. When it closes, the DocumentSettingsPageClosed message
        /// rebuilds the breadcrumb and reloads the list.
        /// </summary>
        private async void mnuSettings_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new DocumentSettingsPage(this.CurrentFolder));
        }
        /// <summary>
        /// Toggles the hamburger menu, shared by the toolbar item and the nav bar.
        /// </summary>
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                // While set, scrolling to the last row fetches nothing. It stays set until the
                // next DoSearch finishes or the page appears again.
                isLoading = true;
                txtSearch.SetFocusOnEntry(false);
                HamburgerMenu.IsVisible = !HamburgerMenu.IsVisible;
            }
            catch (Exception)
            {
                // don't display this error.
            }

        }

        /// <summary>
        /// A document added to another folder or cabinet is left out. With no list bound yet, a
        /// full search runs instead of an append. Otherwise the fetched document is added at the
        /// end of the list.
        /// </summary>
        private async void GlobalEvents_DocumentAddedEvent(int CabinetID, int FolderID, int DocumentID)
        {
            try
            {
                if (CabinetID != CurrentFolder.CabinetID || FolderID != CurrentFolder.FolderID)
                {
                    return;
                }
                if (lstDocuments.ItemsSource == null)
                {
                    DoInitalSearch();
                    return;
                }

                // The old source is disposed but not cancelled. The new one is the one the tap-out
                // overlay would cancel.
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }
                this.CancelSource = new System.Threading.CancellationTokenSource();
                var clsDocumentInstance = new clsDocument();
                // Fetches the single new document by cabinet and document ID.
                var doc = await clsDocumentInstance.GetDocumentAsync(App.ServerURL, App.Token, this.CancelSource.Token, CabinetID, DocumentID);
                // The JSON round trip copies each property whose name matches from the server
                // model into a new DocumentViewModel. Properties not present in both types keep
                // their defaults.
                var json = JsonConvert.SerializeObject(doc);
                var docVM = JsonConvert.DeserializeObject(json, typeof(DocumentViewModel)) as DocumentViewModel;
                (lstDocuments.ItemsSource as ObservableCollection<DocumentViewModel>).Add(docVM);
            }
            catch (Exception)
            {
                // don't display this error.
            }
        }

        /// <summary>
        /// When a list is already bound, each document of this folder is converted and appended in
        /// the order given.
        /// </summary>
        private void GlobalEvents_DocumentsAddedEvent(List<DocumentModel> ListOfDocumentMdl)
        {
            try
            {
                if (lstDocuments.ItemsSource == null)
                {
                    DoInitalSearch();
                    return;
                }
                else
                {
                    // Documents of other folders are skipped one by one. No check is made against
                    // rows already shown, so a document already in the list is added again as a
                    // second row.
                    foreach (var doc in ListOfDocumentMdl)
                    {
                        if (doc.CabinetID != CurrentFolder.CabinetID || doc.FolderID != CurrentFolder.FolderID)
                        {
                            continue;
                        }
                        var json = JsonConvert.SerializeObject(doc);
                        var docVM = JsonConvert.DeserializeObject(json, typeof(DocumentViewModel)) as DocumentViewModel;
                        (lstDocuments.ItemsSource as ObservableCollection<DocumentViewModel>).Add(docVM);
                    }
                }
            }
            catch (Exception)
            {
                // don't display this error.
            }
        }

        /// <summary>
        /// Updates the status shown for one row after a checkout, check-in or undo. Check-in and
        /// checkout both copy the passed status ID, user ID and user name. GetListOfActionButtons
        /// reads these values to choose between Checkout, Check-In and Undo Checkout. An error here
        /// is shown in an alert.
        /// </summary>
        private async void GlobalEvents_DocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            try
            {
                // The row is matched on cabinet and document ID only, not folder. A document not
                // in the list leaves every case without effect.
                var doc = (lstDocuments.ItemsSource as ObservableCollection<DocumentViewModel>).FirstOrDefault(i => i.CabinetID == CabinetID && i.DocumentID == DocumentID);
                switch (CheckoutAction)
                {
                    case GlobalEvents.CheckoutActionEnum.Checkin:
                        if (doc != null)
                        {
                            doc.StatusID = ActionStatusID;
                            doc.StatusUserID = ActionStatusUserID;
                            doc.StatusUserName = ActionStatusUserName;
                        }
                        break;
                    case GlobalEvents.CheckoutActionEnum.Checkout:
                        if (doc != null)
                        {
                            doc.StatusID = ActionStatusID;
                            doc.StatusUserID = ActionStatusUserID;
                            doc.StatusUserName = ActionStatusUserName;
                        }
                        break;
                    // After these values are cleared the row is treated as not checked out, so its
                    // action menu offers Checkout again.
                    case GlobalEvents.CheckoutActionEnum.UndoCheckout:
                        if (doc != null)
                        {
                            doc.StatusUserID = 0;
                            doc.StatusID = 0; // should be 0 not checked out
                            doc.StatusUserName = "";
                        }
                        break;
                }

            }
            catch (Exception err)
            {
                await this.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }
        }

        /// <summary>
        /// Opens the create menu for the folder, after checking that the user may create documents.
        /// The overlay stays visible while the rights are fetched. The finally block hides it as
        /// soon as the chosen branch returns. ImportPhoto, ImportFromTray and TakePhoto are async
        /// void and are not awaited, so they keep running after this method has ended.
        /// </summary>
        private async void TxtSearch_CustomButton1Pressed()
        {
            try
            {
                // Covers the page while the document classes with Create rights are fetched.
                ViewTapOut.IsVisible = true;
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }

                this.CancelSource = new System.Threading.CancellationTokenSource();
                var cls = new global::Cabinet.Portable.clsDocument();

                // Only the count matters here. No class with Create rights for this cabinet means
                // the user may not add documents, so the menu is never shown.
                var results = await cls.GetDocumentsClassesAsync(App.ServerURL, App.Token, this.CancelSource.Token, CurrentFolder.CabinetID, enumRights.Create);
                if (results.Count == 0)
                {
                    await this.DisplayAlert(App.NameOfApp, "Your Galtarix SellaLix user account does not have create rights for this folder.", "Ok");
                    return;
                };
                // The sheet returns the text of the chosen button. Close, or any dismissal,
                // matches no case, so nothing happens.
                string action = await DisplayActionSheet("Action", "Close", null, new string[] { "New", "Import", "Import From Tray", "Take Photo", "Import Multiple" });
                switch (action)
                {
                    // Starts a new document with no file. The key names a per-cabinet setting: for
                    // cabinet 12 it is App.ConnectTo followed by "12LastTabID", with 0 when
                    // nothing is stored.
                    case "New":
                        var tmpPage2 = new TemplateMainPage() { ImportType = TemplateMainPage.ImportTypeEnum.New, CabinetID = CurrentFolder.CabinetID, FolderID = CurrentFolder.FolderID };
                        var key = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                        tmpPage2.CurrentlyOnTabID = CrossSettings.Current.GetValueOrDefault(key, 0);
                        await Navigation.PushModalAsync(tmpPage2);
                        break;
                    case "Import":
                        // These three branches start their flows without awaiting them.
                        ImportPhoto();
                        break;
                    case "Import From Tray":
                        ImportFromTray();
                        break;
                    case "Take Photo":
                        TakePhoto();
                        break;
                    // Picks several photos at once through the platform IDirectoryIO service. The
                    // service answers later with an "ImportMultiplePhotos" message.
                    case "Import Multiple":
                        await CrossMedia.Current.Initialize();
                        var permissionStatus = await CheckCameraAndStoragePermissions();
                        if (!permissionStatus)
                        {
                            await this.DisplayAlert(App.NameOfApp, "Permissions denied to Camera and/or Storage.", "OK");
                            return;
                        }
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert("Photos Not Supported", "Permission not granted to photos.", "OK");
                            return;
                        }

                        // The subscription is made before GetPhotosList is called, so an answer
                        // cannot arrive before anyone listens. The handler removes itself first,
                        // so a later message opens no second page. An empty list opens nothing.
                        // OnDisappearing leaves this subscription in place; Dispose removes it if
                        // it was never answered.
                        MessagingCenter.Subscribe<IDirectoryIO, List<string>>(this, "ImportMultiplePhotos", async (x, arguments) =>
                        {
                            MessagingCenter.Unsubscribe<IDirectoryIO, List<string>>(this, "ImportMultiplePhotos");
                            if (arguments.Count > 0)
                            {
                                TemplateMainPage tmpPage = new TemplateMainPage() { ImportType = TemplateMainPage.ImportTypeEnum.Camera, CabinetID = CurrentFolder.CabinetID, FolderID = CurrentFolder.FolderID };
                                var keyLastTabID = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                                tmpPage.CurrentlyOnTabID = CrossSettings.Current.GetValueOrDefault(keyLastTabID, 0);
                                tmpPage.DocumentFileExtension = "jpg";
                                // The images reach the template page through MultiFileListAssets,
                                // not through a single stream.
                                tmpPage.TheFile = null;
                                tmpPage.MultiFileListAssets = arguments;
                                await Navigation.PushModalAsync(tmpPage);
                            }
                        });

                        // We can't have a background worker in Xamarin.forms (at of May 8th 2019), so we seem to need to set 
                        // get the photos and then pass them to the TemplateMainPage
                        Xamarin.Forms.DependencyService.Get<IDirectoryIO>().GetPhotosList();
                        break;
                }
            }
            catch (Exception e)
            {
                ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
            }
            finally
            {
                // Also runs after a normal return, which happens right after the action sheet or
                // the first awaited step of the chosen branch.
                ViewTapOut.IsVisible = false;
            }

        }

        /// <summary>
        /// Captures a photo and opens the template page in Camera mode with its stream.
        /// Plugin.Media must be initialised before its capability flags are read. Camera and
        /// storage permissions are checked as well. A cancelled capture returns null and ends the
        /// flow silently.
        /// </summary>
        private async void TakePhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();
                var permissionStatus = await CheckCameraAndStoragePermissions();
                if (!permissionStatus)
                {
                    await this.DisplayAlert(App.NameOfApp, "Permissions denied to Camera and/or Storage.", "OK");
                    return;
                }
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await this.DisplayAlert(App.NameOfApp, "No camera avaialble.", "OK");
                    return;
                }
                // The name is "Cabinet_" plus year, month, day, hour, minute and second digits
                // with no separators. The photo is not saved to the device album.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Name = "Cabinet_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".jpg",
                    SaveToAlbum = false

                });

                if (file == null)
                {
                    return;
                }

                TemplateMainPage tmpPage = new TemplateMainPage() { ImportType = TemplateMainPage.ImportTypeEnum.Camera, CabinetID = CurrentFolder.CabinetID, FolderID = CurrentFolder.FolderID };
                var key = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                tmpPage.CurrentlyOnTabID = CrossSettings.Current.GetValueOrDefault(key, 0);
                tmpPage.DocumentFileExtension = "jpg";
                // The template page gets the file name without extension and a stream opened on
                // the photo file. The extension is fixed to "jpg".
                tmpPage.FileName = Path.GetFileNameWithoutExtension(file.Path);
                tmpPage.TheFile = file.GetStream();
                await Navigation.PushModalAsync(tmpPage);
            }
            catch (Exception e)
            {
                await this.DisplayAlert("test", e.Message, "Ok");
            }
        }

        /// <summary>
        /// Same flow as TakePhoto, but picks an existing image from the gallery.
        /// </summary>
        private async void ImportPhoto()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // The shared helper requires camera permission here too, not just storage.
                var permissionStatus = await CheckCameraAndStoragePermissions();
                if (!permissionStatus)
                {
                    await this.DisplayAlert(App.NameOfApp, "Permissions denied to Camera and/or Storage.", "OK");
                    return;
                }

                if (!CrossMedia.Current.IsPickPhotoSupported)
                {
                    await DisplayAlert("Photos Not Supported", "Permission not granted to photos.", "OK");
                    return;
                }
                // Null options use the plugin's defaults. A null result means the user backed out.
                var file = await CrossMedia.Current.PickPhotoAsync(null);

                if (file == null)
                {
                    return;
                }

                TemplateMainPage tmpPage = new TemplateMainPage() { ImportType = TemplateMainPage.ImportTypeEnum.Camera, CabinetID = CurrentFolder.CabinetID, FolderID = CurrentFolder.FolderID };
                var key = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                tmpPage.CurrentlyOnTabID = CrossSettings.Current.GetValueOrDefault(key, 0);
                // The extension is set to "jpg" whatever the picked file's type.
                tmpPage.DocumentFileExtension = "jpg";
                tmpPage.FileName = Path.GetFileNameWithoutExtension(file.Path);
                tmpPage.TheFile = file.GetStream();
                await Navigation.PushModalAsync(tmpPage);
            }
            catch (Exception e)
            {
                await this.DisplayAlert("test", e.Message, "Ok");
            }
        }

        /// <summary>
        /// Opens the document tray as a modal picker. When an item is picked, the picker is closed
        /// and the template page opens in FileSystem mode on that file.
        /// </summary>
        private async void ImportFromTray()
        {
            try
            {
                // The tray page gets the same iml as this page.
                var TrayListPage = new DocumentTrayPage(true);
                TrayListPage.iml = this.iml;
                TrayListPage.TrayItemPicked += async (DocumentTrayViewModel TrayItm) =>
                {
                    TemplateMainPage tmpPage = new TemplateMainPage()
                    {
                        ImportType = TemplateMainPage.ImportTypeEnum.FileSystem,
                        DocumentFileExtension = TrayItm.ExtensionName.Replace(".", "").Trim(),
                        CabinetID = CurrentFolder.CabinetID,
                        FolderID = CurrentFolder.FolderID
                    };
                    // Same last-tab key as the other import paths.
                    var key = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                    tmpPage.CurrentlyOnTabID = CrossSettings.Current.GetValueOrDefault(key, 0);
                    tmpPage.TrayFilePath = TrayItm.FullPath;
                    // The extension above drops every dot and trims: ".pdf " becomes "pdf". The
                    // stream is opened by the platform IDirectoryIO service from the tray item's
                    // full path.
                    tmpPage.TheFile = Xamarin.Forms.DependencyService.Get<IDirectoryIO>().GetFileStream(TrayItm.FullPath);
                    // The tray picker is closed first, so the template page is pushed over this
                    // page and not over the picker.
                    await TrayListPage.ClosePicker();
                    await Navigation.PushModalAsync(tmpPage);
                };
                await Navigation.PushModalAsync(TrayListPage);
            }
            catch (Exception e)
            {
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns true only when both camera and storage are granted. Both are requested together
        /// when either is missing. For example, if camera is granted and storage is denied, both
        /// are requested, and the result depends on the new storage status. Any error is shown in
        /// an alert and gives false.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CheckCameraAndStoragePermissions()
        {
            try
            {
                var cameraStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
                var storagePermissionStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                // The request is skipped entirely when both permissions are already granted.
                if (cameraStatus != PermissionStatus.Granted || storagePermissionStatus != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new Permission[] { Permission.Camera, Permission.Storage });
                    cameraStatus = results[Permission.Camera];
                    storagePermissionStatus = results[Permission.Storage];
                }

                if (cameraStatus == PermissionStatus.Granted && storagePermissionStatus == PermissionStatus.Granted)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
                return false;
            }
        }
        #endregion
        #region txtSearch
        /// <summary>
        /// Cancel and search both reset the list and reload page 1 with whatever text the box then
        /// holds.
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            DoInitalSearch();
        }

        private void txtSearch_SearchPressed()
        {
            DoInitalSearch();
        }

        #endregion
        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        private async void SettingsClicked()
        {
            try
            {
                await Navigation.PushModalAsync(new DocumentSettingsPage(this.CurrentFolder));
            }
            catch (Exception err)
            {
                await this.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }
        }


        /// <summary>
        /// SharedDocLoader gets this page's iml only if it has none, so a value set elsewhere is
        /// kept. isLoading is cleared so scrolling can load pages again, for example after the
        /// hamburger menu set it.
        /// </summary>
        protected override void OnAppearing()
        {
            if (SharedDocLoader.iml == null)
            {
                SharedDocLoader.iml = this.iml;
            }
            AddRemoveEventHandlers(AddTheEvents: true);

            isLoading = false;
            base.OnAppearing();
        }

        /// <summary>
        /// Removes the handlers added in OnAppearing. The DocumentSettingsPageClosed and
        /// ImportMultiplePhotos subscriptions stay until they fire or until Dispose.
        /// </summary>
        protected override void OnDisappearing()
        {
            AddRemoveEventHandlers(false);
            base.OnDisappearing();
        }

        /// <summary>
        /// Called with true on every appearance and with false on every disappearance. A C# event
        /// handler added twice runs twice, so each add must be matched by a remove.
        /// </summary>
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            try
            {
                if (AddTheEvents)
                {
                    // Add event handlers
                    ViewTapOut.AddHandlers();
                    mnuItmMenu.Clicked += OpenMenuView; // New in 3.0
                    mnuItmSettings.Clicked += mnuSettings_Clicked; // New in 3.0
                    HamburgerMenu.AddHandlers(); // New in 3.0
                    txtSearch.AddHandlers();
                    txtSearch.SearchPressed += txtSearch_SearchPressed;
                    txtSearch.CancelPressed += txtSearch_CancelPressed;
                    txtSearch.CustomButton1Pressed += TxtSearch_CustomButton1Pressed;
                    MyNavBar.OpenSettingsRequested += SettingsClicked; // New in 3.0
                    MyNavBar.OpenMenuRequested += OpenMenuView; // New in 3.0
                    lstDocuments.ItemTapped += lstDocuments_OnItemTapped;
                    lstDocuments.ItemAppearing += lstDocuments_ItemAppearing;

                    // Closing the settings page may have changed what the breadcrumb and the
                    // search read, so the breadcrumb is rebuilt and the list reloaded from page 1.
                    // The modal settings page hides this page, so this subscription is kept while
                    // it is open (its close message comes before this page appears again).
                    MessagingCenter.Unsubscribe<DocumentSettingsPage>(this, "DocumentSettingsPageClosed");
                    // Unsubscribing first leaves exactly one subscription, even though this runs
                    // on every appearance and the remove branch never drops it.
                    MessagingCenter.Subscribe<DocumentSettingsPage>(this, "DocumentSettingsPageClosed", (sender) =>
                    {
                        SetBreadCrumbs();
                        SetupViewForFirstSearch(true);
                    });
                    MessagingCenter.Subscribe<DocumentViewModel>(this, "ShowDocumentInformation", (sender) =>
                    {
                        DocLstViewCell_ImageInfoTapRequested(sender);
                    });
                    MessagingCenter.Subscribe<string>(this, "PullToRefreshRequested", (sender) =>
                    {
                        DoInitalSearch();
                    });
                    MessagingCenter.Subscribe<string>(this, "LoadMoreRowsRequested", (sender) =>
                    {
                        // Fetches the next page on request. DoSearch itself does not read
                        // isLoading; only lstDocuments_ItemAppearing does.
                        isLoading = true;
                        DoSearch();
                    });
                    MessagingCenter.Subscribe<DocumentViewModel>(this, "ShowDocumentMenu", (sender) =>
                    {
                        DisplayActionsMenu(sender);
                    });
                    MessagingCenter.Subscribe<DocumentViewModel>(this, "OpenDocument", (sender) =>
                    {
                        HandleDocumentTapped(sender);
                    });
                    MessagingCenter.Subscribe<DocumentViewModel>(this, "OpenDocumentAttachments", (sender) =>
                    {
                        DocLstViewCell_ImageAttachRequested(sender);
                    });
                }
                else
                {
                    // Remove event handlers
                    if (ViewTapOut != null)
                    {
                        // The null checks let this branch run after Dispose has cleared the
                        // controls, for example when the page disappears later.
                        ViewTapOut.RemoveHandlers();
                    }
                    if (txtSearch != null)
                    {
                        txtSearch.RemoveHandlers();
                        txtSearch.SearchPressed -= txtSearch_SearchPressed;
                        txtSearch.CancelPressed -= txtSearch_CancelPressed;
                        txtSearch.CustomButton1Pressed -= TxtSearch_CustomButton1Pressed;
                    }
                    if (mnuItmMenu != null)
                    {
                        mnuItmMenu.Clicked -= OpenMenuView; // New in 3.0
                    }
                    if (mnuItmSettings != null)
                    {
                        mnuItmSettings.Clicked -= mnuSettings_Clicked; // New in 3.0
                    }
                    if (HamburgerMenu != null)
                    {
                        HamburgerMenu.RemoveHandlers(); // New in 3.0
                    }
                    if (MyNavBar != null)
                    {
                        MyNavBar.OpenSettingsRequested -= SettingsClicked; // New in 3.0
                        MyNavBar.OpenMenuRequested -= OpenMenuView; // New in 3.0
                    }
                    if (lstDocuments != null)
                    {
                        lstDocuments.ItemTapped -= lstDocuments_OnItemTapped;
                        lstDocuments.ItemAppearing -= lstDocuments_ItemAppearing;
                    }
                    MessagingCenter.Unsubscribe<DocumentViewModel>(this, "ShowDocumentInformation");
                    MessagingCenter.Unsubscribe<string>(this, "PullToRefreshRequested");
                    MessagingCenter.Unsubscribe<string>(this, "LoadMoreRowsRequested");
                    MessagingCenter.Unsubscribe<DocumentViewModel>(this, "ShowDocumentMenu");
                    MessagingCenter.Unsubscribe<DocumentViewModel>(this, "OpenDocument");
                    MessagingCenter.Unsubscribe<DocumentViewModel>(this, "OpenDocumentAttachments");
                }
            }
            catch (Exception)
            {
                // Don't display this error.
            }
        }
        #endregion

        #region ViewTapOut Overlay

        /// <summary>
        /// Cancels the request now running. DoSearch swallows the OperationCanceledException that
        /// this causes, and its finally block hides the overlay.
        /// </summary>
        private void ViewTapOut_TapOutRequested()
        {
            try
            {
                if (this.CancelSource != null)
                {
                    this.CancelSource.Cancel();
                }
            }
            catch (Exception)
            {
                // Don't display this error.
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Every full reload goes through here, with a new request.
        /// </summary>
        private void DoInitalSearch()
        {
            SetupViewForFirstSearch(true);
        }


        /// <summary>
        /// Returns the name of a tab, or "" when the tab is unknown or the fetch fails. The cabinet
        /// ID is used only for the first fetch; later calls reuse the cached list whatever cabinet
        /// they pass.
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetTabNameFromID(int CabinetID, int TabID)
        {
            try
            {
                // Only the first call, or the first after a failure, goes to the server.
                if (ListOfTabViewModels == null)
                {
                    if (this.CancelSource != null)
                    {
                        this.CancelSource.Dispose();
                        this.CancelSource = null;
                    }
                    this.CancelSource = new System.Threading.CancellationTokenSource();
                    var clsTabInstance = new clsTab();
                    var ListTabs = await clsTabInstance.GetTabsAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID);
                    ListOfTabViewModels = new List<TabViewModel>();
                    for (int i = 0; i < ListTabs.Length; i++)
                    {
                        ListOfTabViewModels.Add(new TabViewModel
                        {
                            CabinetID = ListTabs[i].CabinetID,
                            Description = ListTabs[i].Description,
                            Name = ListTabs[i].Name,
                            TabID = ListTabs[i].TabID,
                            TabOrder = ListTabs[i].TabOrder
                        });
                    }
                }
                if (ListOfTabViewModels == null)
                {
                    return "";
                }

                TabViewModel TheTab = null;
                TheTab = ListOfTabViewModels.FirstOrDefault(i => i.TabID == TabID);
                if (TheTab == null)
                {
                    return "";
                }
                return TheTab.Name;
            }
            catch (Exception)
            {
                // Clearing the cache makes the next call fetch the tabs again.
                ListOfTabViewModels = null;
                return "";
            }
        }

        /// <summary>
        /// Resets the list to its first-search state. The work is queued on the main thread, so the
        /// method returns before anything is cleared. All shown callers pass true. With false the
        /// list is left empty and isLoading stays set, so scrolling fetches nothing until the page
        /// appears again or another search runs.
        /// </summary>
        public void SetupViewForFirstSearch(bool DoSearch = false)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    isLoading = true;
                    // Page 0 and isFirstSearch make the next DoSearch ask for page 1, even though
                    // the row count and the total are both 0.
                    LastLoadedPage = 0;
                    isFirstSearch = true;
                    TotalDocumentsFromSearchResults = 0;
                    // Each row's commands are released before the rows are dropped.
                    if (dvms != null)
                    {
                        foreach (var itm in dvms)
                        {
                            itm.RemoveCommands();
                        }
                        dvms.Clear();
                    }
                    else
                    {
                        // The first call creates the collection and binds it. Later calls only
                        // clear it.
                        dvms = new ObservableCollection<DocumentViewModel>();
                        lstDocuments.ItemsSource = dvms;
                    }
                    if (DoSearch)
                    {
                        this.DoSearch();
                    }
                });
            }
            catch (Exception)
            {
                // don't display this error.
            }
        }

        /// <summary>
        /// The setting is the position chosen in DocumentSettingsPage's sort picker: pairs of
        /// ascending (even) and descending (odd) for title, tab name, original, create and modify
        /// date time. The direction goes to the server as the first reserved argument (1 =
        /// descending). Any other value sorts by title.
        /// </summary>
        private DocumentSortOn GetSortOnColumn()
        {
            try
            {
                // Integer division gives the column and the remainder gives the direction. For
                // example, a setting of 5 gives 5 / 2 = 2, so OriginalDate, and 5 % 2 = 1, so
                // descending. A setting of 8 gives 4, so DateUpdated, ascending.
                switch (Settings.SortDirectionForDocumentList / 2)
                {
                    case 1: // Tabname
                        return DocumentSortOn.TabName;
                    case 2: // Original Datetime
                        return DocumentSortOn.OriginalDate;
                    case 3: // Create Datetime
                        return DocumentSortOn.DateCreated;
                    case 4: // Modify Datetime
                        return DocumentSortOn.DateUpdated;
                    default: // Document Title
                        return DocumentSortOn.Title;
                }
            }
            catch (Exception)
            {
                return DocumentSortOn.Title;
            }
        }

        /// <summary>
        /// Loads rows into dvms. In attachments mode it loads every child document in one call. In
        /// folder mode it loads the next page, and only while rows remain or on the first search
        /// after a reset. When no page is left, it only shows the overlay briefly. Cancellation is
        /// silent, other errors are shown in an alert, and the overlay is always removed at the
        /// end.
        /// </summary>
        private async void DoSearch()
        {
            try
            {
                // The list is dimmed and the tap-out overlay shown while the request runs; tapping
                // the overlay cancels the request.
                slMain.Opacity = 0.3;
                ViewTapOut.TapOutMessage = "Loading.";
                ViewTapOut.IsVisible = true;
                txtSearch.Unfocus();
                var key = string.Format("{0}{1}LastTabID", App.ConnectTo, CurrentFolder.CabinetID);
                var LastUsedTabID = CrossSettings.Current.GetValueOrDefault(key, 0);
                // Attachments mode takes no page number and uses no search text.
                if (DocumentIDForAttachments > 0)
                {
                    // This is the scenario when you selected to look at Attachments to a Document.
                    if (this.CancelSource != null)
                    {
                        this.CancelSource.Cancel();
                        this.CancelSource.Dispose();
                        this.CancelSource = null;
                    }

                    this.CancelSource = new System.Threading.CancellationTokenSource();
                    var doc = new global::Cabinet.Portable.clsDocument();
                    // All children of the parent document, in the order the server returns them.
                    var Docs = await doc.GetChildDocumentsAsync(App.ServerURL, App.Token, this.CancelSource.Token, CurrentFolder.CabinetID, DocumentIDForAttachments);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var OneDoc in Docs)
                        {
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(OneDoc);
                            dvms.Add(JsonConvert.DeserializeObject(json, typeof(DocumentViewModel)) as DocumentViewModel);
                        }
                        // The total is taken from the first row, since each row carries the total
                        // count of its search.
                        if (dvms.Count > 0)
                        {
                            TotalDocumentsFromSearchResults = dvms[0].TotalDocumentCount;
                        }

                        // The results label is hidden in this mode and is simply blanked.
                        lblResultsInformation.Text = string.Empty;
                        lstDocuments.RaiseEndRefreshEvent();
                    });
                    isLoading = false;
                    return;
                }
                else if (dvms.Count < TotalDocumentsFromSearchResults || isFirstSearch)
                {
                    // The page number goes up only once the server has answered, so the first call
                    // after a reset asks for page 1 and a cancelled or failed call asks again for
                    // the same page.
                    // A blank or whitespace-only search box is sent as an empty term. Typing "inv"
                    // sends "cmd:like:contains:inv".
                    string paramText = " ";

                    if (string.IsNullOrWhiteSpace(txtSearch.Text))
                    {
                        paramText = "";
                    }
                    else
                    {
                        paramText = txtSearch.Text;
                    }

                    // Rows per page, taken from the settings.
                    var PageSize = Settings.PageSizeForDocumentList;

                    // A request still waiting (a refresh or search started meanwhile) is cancelled,
                    // so its rows are not added to the list that was cleared for this one.
                    if (this.CancelSource != null)
                    {
                        this.CancelSource.Cancel();
                        this.CancelSource.Dispose();
                        this.CancelSource = null;
                    }

                    this.CancelSource = new System.Threading.CancellationTokenSource();
                    var doc = new global::Cabinet.Portable.clsDocument();
                    // The last three arguments are a fixed 0 and two empty strings. A worked case
                    // with 25 rows per page and a total of 60: after two pages LastLoadedPage is
                    // 2, so page 3 is requested. It returns 10 rows, the count reaches 60, and no
                    // later call fetches again.
                    var Docs = await doc.GetDocumentsAsync(App.ServerURL, App.Token, this.CancelSource.Token, CurrentFolder.CabinetID, CurrentFolder.FolderID, string.Format("cmd:like:contains:{0}", paramText), LastUsedTabID, LastLoadedPage + 1, PageSize, GetSortOnColumn(), Settings.SortDirectionForDocumentList % 2, 0, "", "");
                    // These are updated only after the await returns, so a cancelled call leaves
                    // both unchanged.
                    isFirstSearch = false;
                    LastLoadedPage++;

                    //Need to push this into the main thread so it will update in the UI
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (var OneDoc in Docs)
                        {
                            var json = Newtonsoft.Json.JsonConvert.SerializeObject(OneDoc);
                            dvms.Add(JsonConvert.DeserializeObject(json, typeof(DocumentViewModel)) as DocumentViewModel);
                        }
                        // Re-read after every page, so the total follows the latest server answer.
                        if (dvms.Count > 0)
                        {
                            TotalDocumentsFromSearchResults = dvms[0].TotalDocumentCount;
                        }
                        // Called after the rows are added, so the "Showing" count includes this
                        // page.
                        SetTheBreadText(LastUsedTabID);
                        lstDocuments.RaiseEndRefreshEvent();
                    });
                    isLoading = false;
                }
            }
            catch (OperationCanceledException)
            {
                // Don't display this error.
            }
            catch (Exception e)
            {
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
            }
            finally
            {
                // Cleared on every path, including cancellation, so scrolling can request pages
                // again.
                isLoading = false;
                slMain.Opacity = 1;
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Writes the results summary. The tab name is awaited before the label changes, which may
        /// mean one server call to fill the tab cache.
        /// </summary>
        private async void SetTheBreadText(int LastUsedTabID)
        {
            try
            {
                // The placeholders are out of order: {0} is the row count, {2} the tab name and
                // {1} the total. With 50 rows, a total of 120 and a tab named Invoices, the label
                // reads "Showing: 50 Tab: Invoices Total: 120". An unknown tab leaves an empty
                // name.
                lblResultsInformation.Text = string.Format("Showing: {0} Tab: {2} Total: {1}", dvms.Count, TotalDocumentsFromSearchResults, await GetTabNameFromID(CurrentFolder.CabinetID, LastUsedTabID));
            }
            catch (Exception)
            {
                // don't show this error to the user.
            }

        }
        /// <summary>
        /// Reads the list's SelectedItem rather than e.Item, then treats it like the OpenDocument
        /// message.
        /// </summary>
        private async void lstDocuments_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            try
            {
                if (e == null)
                {
                    return; // has been set to null, do not 'process' tapped event
                }
                DocumentViewModel selectedDocument = lstDocuments.SelectedItem as DocumentViewModel;
                HandleDocumentTapped(selectedDocument);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Handles the tapping of the document list item.  When a user taps on a document it will either open documents in the built in viewer or
        /// use Intent to Preview document to view the document.  On the iPad this will be put in the details page if detail page is available based on
        /// App's IsSplitView setting.
        /// </summary>
        /// <param name="selectedDocument">Document selected by the user</param>
        private async void HandleDocumentTapped(DocumentViewModel selectedDocument)
        {
            try
            {
                // The row is highlighted before the document opens.
                await SetSelectedDocument(selectedDocument);

                bool UseIosInternalPreviewer = Settings.UseIosInternalPreviewer;
                bool UseAndroidIntentToPreview = Settings.UseAndroidIntentToPreview;

                // The three branches are tested in order. On iOS with the internal previewer
                // enabled, every file except .msg is downloaded and previewed locally. On Android
                // with intent preview enabled, the document goes to OpenInForDocument with false,
                // the same call as the "Open In" action. Every other case, including .msg on iOS,
                // opens DocPreviewPage.
                if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS & UseIosInternalPreviewer && IsSupportedInternalPreview(selectedDocument))
                {
                    SharedDocLoader.DownloadDocumentAndDoLocalPreview(selectedDocument.CabinetID, selectedDocument.DocumentID);
                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android & UseAndroidIntentToPreview)
                {
                    SharedDocLoader.OpenInForDocument(selectedDocument.CabinetID, selectedDocument.DocumentID, false);
                }
                else
                {
                    // In split view the preview goes to the details pane through iml; otherwise it
                    // is pushed on the navigation stack.
                    var docPrevPg = new DocPreviewPage(selectedDocument);
                    if (!App.IsSplitView)
                    {
                        await Navigation.PushAsync(docPrevPg);
                    }
                    else
                    {
                        this.ShowPageInDetails(docPrevPg);
                    }
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns false only for Outlook .msg files, after trimming, lower-casing and removing
        /// dots: " .MSG" becomes "msg". A null ExtensionName throws, and HandleDocumentTapped's
        /// alert shows the error.
        /// </summary>
        private bool IsSupportedInternalPreview(DocumentViewModel DocMdl)
        {
            var result = true;

            if (DocMdl.ExtensionName.Trim().ToLower().Replace(".", "") == "msg")
            {
                result = false;
            }
            else
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Fetches the next page when the last row scrolls into view. The check is queued on the
        /// main thread, so it runs after any queued row additions.
        /// </summary>
        private void lstDocuments_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A request already running, or an empty list, stops here.
                if (isLoading)
                {
                    return;
                }
                if (dvms.Count == 0)
                {
                    return;
                }
                var viewModel = e.Item as DocumentViewModel;
                // Only the row at the end of dvms triggers a fetch; any other row appearing does
                // nothing.
                if (viewModel == dvms[dvms.Count - 1])
                {
                    if (DocumentIDForAttachments == 0)
                    {
                        // Attachments mode never pages. Otherwise the row's position is compared
                        // with its own DocumentCount. With 25 rows the last index is 24, so a
                        // DocumentCount of 25 means no request is made.
                        if (dvms.IndexOf(viewModel) != (viewModel.DocumentCount - 1))
                        {
                            isLoading = true;
                            DoSearch();
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Tears the page down. This page does not implement IDisposable, so it runs only when
        /// called. It is the only place the global events are removed. Everything runs in one try,
        /// so the first failure silently skips the rest. A second call stops at the first control
        /// already set to null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Without these removals the static events keep this page alive and keep updating
                // its rows.
                GlobalEvents.DocumentCheckOutActionEvent -= GlobalEvents_DocumentCheckOutActionEvent;
                GlobalEvents.DocumentAddedEvent -= GlobalEvents_DocumentAddedEvent;
                GlobalEvents.DocumentsAddedEvent -= GlobalEvents_DocumentsAddedEvent;

                if (dvms != null)
                {
                    foreach (var itm in dvms)
                    {
                        itm.RemoveCommands();
                    }
                }
                if (dvms != null)
                {
                    dvms.Clear();
                    dvms = null;
                }
                if (CurrentFolder != null)
                {
                    // The folder object is the same instance handed to any attachments page opened
                    // from here. Clearing CabinetInfo therefore also affects those pages' "Folder
                    // Information" action.
                    CurrentFolder.CabinetInfo = null;
                    CurrentFolder = null;
                }
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }

                // Runs while the controls still exist, because the remove branch calls into them.
                AddRemoveEventHandlers(false);
                if (HamburgerMenu != null)
                {
                    HamburgerMenu.RemoveHandlers();
                    HamburgerMenu.Content = null;
                    HamburgerMenu = null;
                }
                // These two subscriptions survive OnDisappearing, so they are dropped here.
                MessagingCenter.Unsubscribe<IDirectoryIO, List<string>>(this, "ImportMultiplePhotos");
                MessagingCenter.Unsubscribe<DocumentSettingsPage>(this, "DocumentSettingsPageClosed");
                txtSearch.Content = null;
                txtSearch = null;
                MyNavBar.Content = null;
                MyNavBar = null;
                lstDocuments.RefreshCommand = null;
                lstDocuments.BindingContext = null;
                lstDocuments.ItemTemplate = null;
                lstDocuments.ItemsSource = null;
                lstDocuments = null;
                ViewTapOut.RemoveHandlers();
                ViewTapOut.Content = null;
                ViewTapOut = null;
                SearchAndInfoPanel = null;
                this.slMain = null;
                this.Content = null;
            }
            catch (Exception)
            {
                // don't display this error.
            }
        }

        private async void DocLstViewCell_ImageTapRequested(DocumentViewModel SelectedDocument)
        {
            await SetSelectedDocument(SelectedDocument);
            DisplayActionsMenu(SelectedDocument);
        }

        /// <summary>
        /// Opens another DocumentPage for the chosen document's children. It keeps the same folder
        /// and iml, and the chosen document's ID and title become the parent ID and breadcrumb.
        /// </summary>
        private async void DocLstViewCell_ImageAttachRequested(DocumentViewModel SelectedDocument)
        {
            try
            {
                await SetSelectedDocument(SelectedDocument);

                await Navigation.PushAsync(new DocumentPage(this.CurrentFolder, SelectedDocument.DocumentID, SelectedDocument.Title) { iml = this.iml });
            }
            catch (Exception err)
            {
                await this.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }

        }

        /// <summary>
        /// Opens the information page for a row, in the details pane in split view, otherwise
        /// pushed. Errors are shown through the application's main page.
        /// </summary>
        private async void DocLstViewCell_ImageInfoTapRequested(DocumentViewModel SelectedDocument)
        {
            try
            {
                await SetSelectedDocument(SelectedDocument);
                var doc = new DocumentInformationPage(SelectedDocument, DocumentInformationPage.StartInfoPage.Information);
                if (App.IsSplitView)
                {
                    this.ShowPageInDetails(doc);
                }
                else
                {
                    await Navigation.PushAsync(doc);
                }
            }
            catch (Exception err)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }

        }

        /// <summary>
        /// Does nothing when iml is null, so in split view such pages open nowhere.
        /// </summary>
        private async void ShowPageInDetails(Page ThePage)
        {
            try
            {
                if (!(iml == null))
                {
                    iml.SetDetailsPage(ThePage, true);
                }
            }
            catch (Exception err)
            {
                await this.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }
        }

        /// <summary>
        /// The user selected a document, we don't want it to show a different color for all selected documents - just the last one they selected.
        /// </summary>
        /// <param name="SelectedDocument"></param>
        private async Task SetSelectedDocument(DocumentViewModel SelectedDocument)
        {
            try
            {
                // The local name hides the dvms field but reads the same bound collection.
                var dvms = lstDocuments.ItemsSource as ObservableCollection<DocumentViewModel>;
                if (dvms != null)
                {
                    // Since only 1 document can be selected at a time...
                    foreach (var itm in dvms)
                    {
                        if (itm.DocumentID != SelectedDocument.DocumentID)
                        {
                            if (itm.TheCellsBackGroundColor != Color.Transparent)
                            {
                                itm.TheCellsBackGroundColor = Color.Transparent;
                            }
                        }
                        else
                        {
                            SelectedDocument.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
                        }
                    }
                }
                await Task.Delay(10);
                return;
            }
            catch (Exception)
            {
                // Don't display this error.
            }
        }

        /// <summary>
        /// Chooses the action sheet buttons from the row's status. If the row is checked out by the
        /// current user, it offers Check-In and Undo Checkout. If it is checked out by someone
        /// else, it offers neither. Otherwise it offers Checkout. The texts must match the case
        /// labels in DisplayActionsMenu exactly.
        /// </summary>
        private string[] GetListOfActionButtons(DocumentViewModel DocumentViewMdl)
        {
            string[] MsgActions = null;
            if (DocumentViewMdl.StatusID == (int)Enumerations.Status.CheckedOut && DocumentViewMdl.StatusUserID == App.CabinetUserID) // Checked Out
            {
                MsgActions = new string[]{
                    "Open In",
                    "Check-In",
                    "Undo Checkout",
                    "Folder Information",
                    "Document Information",
                    "Trace",
                    "Preview Document",
                    "Route",
                    "Favorite"
                };
            }
            else if (DocumentViewMdl.StatusID == (int)Enumerations.Status.CheckedOut && DocumentViewMdl.StatusUserID != App.CabinetUserID) // Checked Out by Another
            {
                MsgActions = new string[]{
                    "Open In",
                    "Folder Information",
                    "Document Information",
                    "Trace",
                    "Preview Document",
                    "Route",
                    "Favorite"
                };
            }
            else
            {
                MsgActions = new string[]{
                    "Open In",
                    "Checkout",
                    "Folder Information",
                    "Document Information",
                    "Trace",
                    "Preview Document",
                    "Route",
                    "Favorite"
                };
            }
            return MsgActions;
        }

        /// <summary>
        /// Runs the chosen action for one row. Each page opens in the details pane in split view,
        /// otherwise on the navigation stack; Route opens modally. Favorite toggles on BookmarkID
        /// and broadcasts the result as "FavoriteToggled". A dismissed sheet matches no case, and
        /// any error is shown in an alert.
        /// </summary>
        private async void DisplayActionsMenu(DocumentViewModel DocumentViewMdl)
        {
            try
            {
                string action = await DisplayActionSheet("Action", "Close", null, GetListOfActionButtons(DocumentViewMdl));
                switch (action)
                {
                    case "Folder Information":
                        // Uses the folder's CabinetInfo, which is null after Dispose.
                        var folder = new FolderInformationPage(CurrentFolder.CabinetInfo, this.CurrentFolder, FolderInformationPage.StartInfoPage.Indexes);
                        if (App.IsSplitView)
                        {
                            this.ShowPageInDetails(folder);
                        }
                        else
                        {
                            await Navigation.PushAsync(folder);
                        }
                        break;
                    case "Document Information":
                        var doc = new DocumentInformationPage(DocumentViewMdl, DocumentInformationPage.StartInfoPage.Information);
                        if (App.IsSplitView)
                        {
                            this.ShowPageInDetails(doc);
                        }
                        else
                        {
                            await Navigation.PushAsync(doc);
                        }
                        break;
                    case "Trace":
                        var trace = new DocumentInformationPage(DocumentViewMdl, DocumentInformationPage.StartInfoPage.Trace);
                        if (App.IsSplitView)
                        {
                            this.ShowPageInDetails(trace);
                        }
                        else
                        {
                            await Navigation.PushAsync(trace);
                        }
                        break;

                    case "Preview Document":
                        DocPreviewPage docP = new DocPreviewPage(DocumentViewMdl);
                        if (App.IsSplitView)
                        {
                            this.ShowPageInDetails(docP);
                        }
                        else
                        {
                            await Navigation.PushAsync(docP);
                        }
                        break;
                    case "Route":
                        // Starts a new route with this single document.
                        var routePage = new WorkflowNewRoute(global::IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Document);
                        routePage.AddDocument(DocumentViewMdl);
                        await Navigation.PushModalAsync(routePage);
                        break;
                    case "Open In":
                        SharedDocLoader.OpenInForDocument(DocumentViewMdl.CabinetID, DocumentViewMdl.DocumentID, false);
                        break;
                    case "Checkout":
                        // Checkout goes through OpenInForDocument with true, unlike "Open In",
                        // which passes false.
                        SharedDocLoader.OpenInForDocument(DocumentViewMdl.CabinetID, DocumentViewMdl.DocumentID, true);
                        break;
                    case "Undo Checkout":
                        SharedDocLoader.UndoCheckout(DocumentViewMdl.CabinetID, DocumentViewMdl.DocumentID);
                        break;
                    case "Check-In":
                        // Takes no document arguments; it works on whatever SharedDocLoader itself
                        // holds.
                        SharedDocLoader.CheckIn();
                        break;
                    case "Favorite":
                        // The shared source is replaced, like every other request on this page.
                        if (this.CancelSource != null)
                        {
                            this.CancelSource.Dispose();
                            this.CancelSource = null;
                        }
                        this.CancelSource = new System.Threading.CancellationTokenSource();
                        var cls = new global::Cabinet.Portable.clsFavorites();
                        // 0 means the document is not a favorite yet, so it is added. Otherwise
                        // the existing bookmark is removed.
                        if (DocumentViewMdl.BookmarkID == 0)
                        {
                            var favMdl = new FavoriteModel
                            {
                                CabinetID = DocumentViewMdl.CabinetID,
                                FolderID = DocumentViewMdl.FolderID,
                                DocumentID = DocumentViewMdl.DocumentID,
                                Name = DocumentViewMdl.Title,
                                Label = "Document",
                                UserID = App.CabinetUserID,
                                DocumentTitle = DocumentViewMdl.Title,
                                Extension = DocumentViewMdl.ExtensionName
                            };

                            var result = await cls.AddFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, favMdl);
                            cls = null;
                            // The ID the server returns is sent along, so FavoriteToggled can
                            // store it as the row's BookmarkID.
                            favMdl.ID = result;
                            MessagingCenter.Send(JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(favMdl), typeof(FavoriteViewModel)) as FavoriteViewModel, "FavoriteToggled");
                        }
                        else
                        {
                            // The bookmark is removed by its ID. The message sent next carries ID
                            // 0, which puts the row back into the "add" state.
                            await cls.RemoveFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, DocumentViewMdl.BookmarkID);
                            var favMdl = new FavoriteModel
                            {
                                CabinetID = DocumentViewMdl.CabinetID,
                                FolderID = DocumentViewMdl.FolderID,
                                DocumentID = DocumentViewMdl.DocumentID,
                                Name = DocumentViewMdl.Title,
                                Label = "Document",
                                UserID = App.CabinetUserID,
                                ID = 0 // This is 0 because it isn't set in the server until we add it.
                            };
                            cls = null;
                            MessagingCenter.Send(JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(favMdl), typeof(FavoriteViewModel)) as FavoriteViewModel, "FavoriteToggled");
                        }
                        // Asks the list to redraw its rows after the favorite changes.
                        lstDocuments.RaiseRefreshDataEvent();
                        break;
                }
            }
            catch (Exception err)
            {
                await this.DisplayAlert(App.NameOfApp, err.Message, "Ok");
            }
        }
        /// <summary>
        /// Public, and called both from the constructor and when the settings page closes, because
        /// the settings decide whether the breadcrumb is visible.
        /// </summary>
        public void SetBreadCrumbs()
        {
            try
            {
                lblBreadCrumbs.IsVisible = Settings.DocumentBreadCrumbsIsVisible;
                // Folder mode shows the folder's DisplaySortIndex; attachments mode shows the
                // parent document's title.
                lblBreadCrumbs.Text = (DocumentIDForAttachments == 0) ? CurrentFolder.DisplaySortIndex : DocumentTitleForParentDocument;
            }
            catch (Exception)
            {
                // this function is called very often, so we don't want the current breadcrumb to be set then removed.
                lblBreadCrumbs.IsVisible = false;
            }

        }
        #endregion
    }
}
