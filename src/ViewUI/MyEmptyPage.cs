/*
 * Shows one cabinet's folders as a paged, searchable list and lets the user open, inspect, edit,
 * route or favorite them. DoSearch fetches the next page using the search text prefixed by the
 * saved search type, and appends it to the collection bound to lstFolders; SetupViewForFirstSearch
 * resets paging before a fresh search. Control and message handlers attach in OnAppearing and
 * detach in OnDisappearing, while the cabinet add and edit events attach in the constructor and
 * detach in Dispose. Each server call replaces the shared CancelSource, so a tap on the overlay
 * cancels only the latest call.
 */
using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.UI.Document;
using IxbeLio.UI.Folder;
using IxbeLio.UI.Workflow;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxbeLio.ViewUI
{
    public partial class MyEmptyPage : ContentPage
    {
        #region Variables

        /// <summary>
        /// Login manager set from outside. It is used only to show a page in the details pane and
        /// is passed on to the document page when a folder opens. When it is null,
        /// ShowPageInDetails shows nothing.
        /// </summary>
        public ILoginManager iml;
        /// <summary>
        /// Cabinet whose folders are listed. Its ID scopes every server call, and its default and
        /// reference indexes back the saved sort settings.
        /// </summary>
        private CabinetModel CurrentCabinetMdl;
        /// <summary>
        /// Toolbar items built by SetMenuItems; Dispose sets both to null.
        /// </summary>
        private ToolbarItem mnuItmMenu;
        private ToolbarItem mnuItmSettings;
        /// <summary>
        /// Shared by every server call on this page. Each call disposes the previous source and
        /// creates a new one, so ViewTapOut_TapOutRequested only cancels the most recent request.
        /// </summary>
        private CancellationTokenSource CancelSource;
        private bool isLoading;
        /// <summary>
        /// True until the first page of a search is requested. It lets DoSearch run even though the
        /// list is empty and the total is still 0.
        /// </summary>
        private bool isFirstSearch;
        /// <summary>
        /// Last page number requested. It is 0 after a reset and is incremented before each
        /// request, so the first request asks for page 1.
        /// </summary>
        private int LastLoadedPage;
        /// <summary>
        /// Total matching folders, read from the first returned row. DoSearch stops requesting once
        /// the list holds this many.
        /// </summary>
        private int TotalFoldersFromSearchResults;
        /// <summary>
        /// Rows bound as the list's ItemsSource. A new collection replaces it on every fresh
        /// search, and some methods read lstFolders.ItemsSource instead, which points to the same
        /// instance.
        /// </summary>
        ObservableCollection<FolderViewModel> fvms;

        #endregion

        /// <summary>
        /// Binds an empty collection at once, so FolderCount and the handlers find a non-null
        /// source before any search runs. No search is started here.
        /// </summary>
        public MyEmptyPage(CabinetModel CabinetMdl)
        {
            InitializeComponent();
            this.CurrentCabinetMdl = CabinetMdl;
            this.fvms = new ObservableCollection<FolderViewModel>();
            this.lstFolders.ItemsSource = this.fvms;
            // Unwired in Dispose.
            this.WireUpGlobalEvents(true);
        }

        #region Destructor, Dispose Method, and ReleaseMemory Methods

        /// <summary>
        /// Does no cleanup; releasing handlers, controls and rows is left to Dispose.
        /// </summary>
        ~MyEmptyPage()
        {
        }

        #endregion

        /// <summary>
        /// Keeps a row's bookmark ID in step with a favorite that was added or removed. It finds
        /// the row with the same cabinet and folder IDs and copies the favorite's ID, which is 0
        /// after a removal. Folders that are not listed are ignored, and any error is swallowed.
        /// </summary>
        public void FavoriteToggled(FavoriteViewModel Favorite)
        {
            try
            {
                if (lstFolders.ItemsSource != null)
                {
                    FolderViewModel FolderItem = ((ObservableCollection<FolderViewModel>)lstFolders.ItemsSource).FirstOrDefault(i => i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID);
                    if (FolderItem != null)
                    {
                        FolderItem.BookMarkID = Favorite.ID;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #region Helper Methods

        /// <summary>
        /// Attaches or detaches this page's control events and MessagingCenter subscriptions. It is
        /// called with true on appearing, and with false on disappearing and in Dispose.
        /// </summary>
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            if (AddTheEvents)
            {
                this.ViewTapOut.AddHandlers();
                this.HamburgerMenu.AddHandlers();
                this.ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
                this.MyNavBar.OpenMenuRequested += OpenMenuView;
                this.MyNavBar.OpenSettingsRequested += SettingsClicked;
                this.txtSearch.AddHandlers();
                this.txtSearch.SearchPressed += txtSearch_SearchPressed;
                this.txtSearch.CancelPressed += txtSearch_CancelPressed;
                this.txtSearch.CustomButton1Pressed += txtSearch_CustomButton1Pressed;
                this.lstFolders.ItemTapped += lstFolders_OnItemTapped;
                this.lstFolders.ItemAppearing += lstFolders_ItemAppearing;
                // Every subscription uses this page as subscriber, so the matching Unsubscribe
                // calls below remove exactly these. A pull-to-refresh restarts the search from
                // page 1.
                MessagingCenter.Subscribe<FolderViewModel>(this, "ShowFolderInformation", (sender) => {
                    ShowFolderInformation(sender);
                });
                MessagingCenter.Subscribe<string>(this, "PullToRefreshRequested", (sender) => {
                    this.DoInitalSearch();
                });
                // A load-more request keeps the current paging and fetches the next page.
                // isLoading is set first so lstFolders_ItemAppearing does not request the same
                // page again.
                MessagingCenter.Subscribe<string>(this, "LoadMoreRowsRequested", (sender) => {
                    this.isLoading = true;
                    this.DoSearch();
                });
            }
            else
            {
                // Each control is null-checked because Dispose sets them to null after this
                // removal path has run.
                if (this.ViewTapOut != null)
                {
                    this.ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
                    this.ViewTapOut.RemoveHandlers();
                }
                if (this.HamburgerMenu != null)
                {
                    this.HamburgerMenu.RemoveHandlers();
                }
                if (this.MyNavBar != null)
                {
                    this.MyNavBar.OpenMenuRequested -= OpenMenuView;
                    this.MyNavBar.OpenSettingsRequested -= SettingsClicked;
                }
                if (this.txtSearch != null)
                {
                    this.txtSearch.RemoveHandlers();

                    this.txtSearch.SearchPressed -= txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed -= txtSearch_CancelPressed;
                    this.txtSearch.CustomButton1Pressed -= txtSearch_CustomButton1Pressed;
                }
                if (this.lstFolders != null)
                {
                    this.lstFolders.ItemTapped -= lstFolders_OnItemTapped;
                    this.lstFolders.ItemAppearing -= lstFolders_ItemAppearing;
                }
                if (this.mnuItmMenu != null)
                {
                    this.mnuItmMenu.Clicked -= OpenMenuView;
                    this.mnuItmSettings.Clicked -= mnuItmSetting_Clicked;
                }
                MessagingCenter.Unsubscribe<FolderViewModel>(this, "ShowFolderInformation");
                MessagingCenter.Unsubscribe<string>(this, "PullToRefreshRequested");
                MessagingCenter.Unsubscribe<string>(this, "LoadMoreRowsRequested");
                MessagingCenter.Unsubscribe<FolderViewModel>(this, "ShowFolderMenu");
                MessagingCenter.Unsubscribe<FolderViewModel>(this, "OpenFolder");
            }
        }

        /// <summary>
        /// Highlights the folder, then opens its information page on the Indexes tab. The page goes
        /// to the details pane in split view; otherwise it is pushed on the navigation stack.
        /// Errors are shown as an alert.
        /// </summary>
        private async void ShowFolderInformation(FolderViewModel FolderViewMdl)
        {
            try
            {
                await this.SetSelectedFolder(FolderViewMdl);
                IxbeLio.UI.Folder.FolderInformationPage nextPage = new IxbeLio.UI.Folder.FolderInformationPage(this.CurrentCabinetMdl, FolderViewMdl, IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes);
                if ((App.IsSplitView))
                {
                    ShowPageInDetails(nextPage);
                }
                else
                {
                    await this.Navigation.PushAsync(nextPage);
                }
            }
            catch (Exception e)
            {
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
            }
        }

        /// <summary>
        /// Hands the page to the login manager for the details pane. Without a login manager
        /// nothing is shown.
        /// </summary>
        private async void ShowPageInDetails(Page ThePage)
        {
            try
            {
                if (this.iml != null)
                {
                    this.iml.SetDetailsPage(ThePage, true);
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Marks the row before showing the action sheet, so the row the actions apply to is
        /// highlighted. DisplayActionsMenu is not awaited, so its errors are alerted inside it.
        /// </summary>
        private async void ShowFolderContextMenu(FolderViewModel FolderViewMdl)
        {
            try
            {
                await this.SetSelectedFolder(FolderViewMdl);
                this.DisplayActionsMenu(FolderViewMdl);
            }
            catch (Exception e)
            {
                await this.DisplayAlert(App.NameOfApp, e.Message, "Ok");
            }
        }

        /// <summary>
        /// Handles a folder created elsewhere in the app. If it belongs to this cabinet, the folder
        /// is fetched from the server and inserted at the top of the list. Errors, including a
        /// cancelled fetch, are swallowed and the list stays as it was.
        /// </summary>
        private async void GlobalEvents_FolderAddEvent(int CabinetID, int FolderID)
        {
            try
            {
                if (this.CurrentCabinetMdl != null)
                {
                    if (this.CurrentCabinetMdl.CabinetID == CabinetID)
                    {
                        ObservableCollection<FolderViewModel> FolderList = (ObservableCollection<FolderViewModel>)lstFolders.ItemsSource;
                        if (this.CancelSource != null)
                        {
                            this.CancelSource.Dispose();
                            this.CancelSource = null;
                        }
                        this.CancelSource = new CancellationTokenSource();
                        // Uses a fresh cancellation source, so ViewTapOut_TapOutRequested can stop
                        // this fetch.
                        FolderModel folder = await new clsFolder().GetFolderAsync(App.ServerURL, App.Token, this.CancelSource.Token, CabinetID, FolderID);
                        // Attaches the cabinet to the new row, as DoSearch does for each fetched
                        // folder.
                        folder.CabinetInfo = this.CurrentCabinetMdl;
                        FolderList.Insert(0, FolderViewModel.ConvertModelToViewModel(folder));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a folder edited elsewhere in the app. If that folder is in this list, it is
        /// refetched and only its Indexes are copied onto the existing view model. Folders that are
        /// not listed are skipped without a server call.
        /// </summary>
        private async void GlobalEvents_FolderEditEvent(int CabinetID, int FolderID)
        {
            try
            {
                if (this.CurrentCabinetMdl != null)
                {
                    if (this.CurrentCabinetMdl.CabinetID == CabinetID)
                    {
                        ObservableCollection<FolderViewModel> FolderList = (ObservableCollection<FolderViewModel>)lstFolders.ItemsSource;
                        var FolderItem = FolderList.FirstOrDefault(i => i.CabinetID == CabinetID && i.FolderID == FolderID);
                        if (FolderItem != null)
                        {
                            if (this.CancelSource != null)
                            {
                                this.CancelSource.Dispose();
                                this.CancelSource = null;
                            }
                            this.CancelSource = new CancellationTokenSource();
                            FolderModel Folder = await new clsFolder().GetFolderAsync(App.ServerURL, App.Token, this.CancelSource.Token, CabinetID, FolderID);
                            // The row's other fields keep their listed values.
                            // RaiseRefreshDataEvent then asks the list to redraw its cells.
                            FolderItem.Indexes = Folder.Indexes;
                            this.lstFolders.RaiseRefreshDataEvent();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Pairs with the constructor and Dispose. The constructor subscribes and Dispose
        /// unsubscribes, so these stay active while the page is off screen, unlike the handlers in
        /// AddRemoveEventHandlers.
        /// </summary>
        private void WireUpGlobalEvents(bool AddEvents)
        {
            if (AddEvents)
            {
                GlobalEvents.FolderAddEvent += GlobalEvents_FolderAddEvent;
                GlobalEvents.FolderEditEvent += GlobalEvents_FolderEditEvent;
            }
            else
            {
                GlobalEvents.FolderAddEvent -= GlobalEvents_FolderAddEvent;
                GlobalEvents.FolderEditEvent -= GlobalEvents_FolderEditEvent;
            }
        }

        /// <summary>
        /// Removes focus from the search box, then toggles the hamburger menu's visibility.
        /// </summary>
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                txtSearch.SetFocusOnEntry(false);
                this.HamburgerMenu.IsVisible = !(this.HamburgerMenu.IsVisible);
            }
            catch (Exception)
            {
            }
        }

        private void mnuItmSetting_Clicked(object sender, EventArgs e)
        {
            SettingsClicked();
        }

        /// <summary>
        /// Builds the Menu and Settings toolbar items. Settings gets an icon only on iOS and
        /// Android and shows text alone on other platforms. Menu has priority 1 and Settings has
        /// priority 0.
        /// </summary>
        private void SetMenuItems()
        {
            this.mnuItmMenu = new ToolbarItem();
            this.mnuItmSettings = new ToolbarItem();
            this.mnuItmMenu.Text = "Menu";
            this.mnuItmMenu.IconImageSource = ImageSource.FromFile("menu.png");
            this.mnuItmMenu.Priority = 1;
            this.mnuItmMenu.Order = ToolbarItemOrder.Primary;
            this.mnuItmSettings.Text = "Settings";
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    this.mnuItmSettings.IconImageSource = ImageSource.FromFile("settings.png");
                    break;

                case Device.Android:
                    this.mnuItmSettings.IconImageSource = ImageSource.FromFile("settings.png");
                    break;

                case Device.UWP:
                    this.mnuItmSettings.IconImageSource =null;
                    break;

                default:
                    this.mnuItmSettings.IconImageSource = null;
                    break;
            }
            this.mnuItmSettings.Priority = 0;
            this.mnuItmSettings.Order = ToolbarItemOrder.Primary;
            this.ToolbarItems.Add(this.mnuItmMenu);
            this.ToolbarItems.Add(this.mnuItmSettings);
        }

        /// <summary>
        /// Applies platform layout. On Android the title shows the app icon, and in split view the
        /// custom nav bar is shown with this page as its parent. The column splitter is 1 unit wide
        /// only in split view on iOS; otherwise it is 0 wide and the nav bar padding is removed.
        /// </summary>
        private void SetDeviceAndOSSpecificStartupItems()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));
                if (App.IsSplitView)
                {
                    this.MyNavBar.ParentPage = this;
                    this.MyNavBar.IsVisible = true;
                }
            }
            if ((App.IsSplitView) && (Device.RuntimePlatform == Device.iOS))
            {
                this.grdColumnSpliter.Width = 1;
            }
            else
            {
                this.grdColumnSpliter.Width = 0;
                this.MyNavBar.Padding = new Thickness(0, 0, 0, 0);
            }
        }

        /// <summary>
        /// Cancel and submit in the search box both restart from page 1 with whatever text the box
        /// then holds.
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            this.DoInitalSearch();
        }

        private void txtSearch_SearchPressed()
        {
            this.DoInitalSearch();
        }

        /// <summary>
        /// Registers for the settings page's closing message before pushing that page modally, so
        /// the list is rebuilt with the new settings once it closes.
        /// </summary>
        private async void SettingsClicked()
        {
            HandleMessageRegistrationForSettingsPage(true, "FolderSettingsPageClosed", this);
            await this.Navigation.PushModalAsync(new IxbeLio.UI.Folder.FolderSettingsPage(this.CurrentCabinetMdl));
        }

        /// <summary>
        /// Handles both roles. With true, it subscribes thePage to MessageToCatch, and the handler
        /// calls back with false. With false, it reruns the search from page 1, refreshes the
        /// breadcrumb and placeholder for the new settings, and unsubscribes, so each opening is
        /// handled once.
        /// </summary>
        public void HandleMessageRegistrationForSettingsPage(bool IsSubscribe, string MessageToCatch, Page thePage)
        {
            if (IsSubscribe)
            {
                MessagingCenter.Subscribe<IxbeLio.UI.Folder.FolderSettingsPage>(thePage, MessageToCatch, (sender) => {
                    HandleMessageRegistrationForSettingsPage(false, MessageToCatch, thePage);
                });
            }
            else
            {
                this.SetupViewForFirstSearch(DoSearch: true);
                this.SetBreadCrumbsAndFoldeSearchPlaceHolder();
                MessagingCenter.Unsubscribe<IxbeLio.UI.Folder.FolderSettingsPage>(thePage, MessageToCatch);
            }
        }

        private void DoInitalSearch()
        {
            this.SetupViewForFirstSearch(DoSearch: true);
        }

        /// <summary>
        /// Tapping the loading overlay cancels the current server call. That call's own catch then
        /// clears the loading state.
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
            }
        }

        #endregion

        #region Page Helper Methods

        /// <summary>
        /// Handlers are detached while the page is hidden and reattached when it shows again. Each
        /// appearance therefore adds one set, and messages sent while another page is on top are
        /// not handled here.
        /// </summary>
        protected override void OnDisappearing()
        {
            this.AddRemoveEventHandlers(false);
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            this.AddRemoveEventHandlers(true);
            base.OnAppearing();
        }

        /// <summary>
        /// Releases the page: removes row commands, empties and drops the collection, disposes the
        /// cancellation source, detaches all handlers and global events, and sets the controls and
        /// grid definitions to null. An exception stops the remaining steps silently, so the event
        /// cleanup is placed before the controls are set to null.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.fvms != null)
                {
                    // Commands are removed from each row before the rows leave the collection.
                    foreach (FolderViewModel fvm in this.fvms)
                    {
                        fvm.RemoveCommands();
                    }
                    // RemoveAt raises one Remove notification per row to the bound list, where
                    // Clear would raise a single Reset.
                    while (this.fvms.Count > 0)
                    {
                        this.fvms.RemoveAt(0);
                    }
                    this.fvms = null;
                }
                this.CurrentCabinetMdl = null;
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }
                this.mnuItmMenu = null;
                this.mnuItmSettings = null;
                // Handler removal runs while the controls are still set, because it unsubscribes
                // from each of them.
                this.AddRemoveEventHandlers(false);
                this.HamburgerMenu.RemoveHandlers();
                this.HamburgerMenu.Content = null;
                this.HamburgerMenu = null;
                this.WireUpGlobalEvents(false);
                this.txtSearch.Content = null;
                this.txtSearch = null;
                this.MyNavBar.Content = null;
                this.MyNavBar = null;
                this.lstFolders.BindingContext = null;
                this.lstFolders.ItemTemplate = null;
                this.lstFolders.ItemsSource = null;
                this.lstFolders = null;
                this.ViewTapOut.RemoveHandlers();
                this.ViewTapOut.Content = null;
                this.ViewTapOut = null;
                this.slSearchBox = null;
                this.slMain = null;
                this.lblBreadCrumbs = null;
                this.SearchAndInfoPanel = null;
                this.BoxViewSeparator = null;
                this.MainTopGrid.ColumnDefinitions.Clear();
                this.MainTopGrid.RowDefinitions.Clear();
                this.MainTopGrid = null;
                this.iml = null;
                this.CurrentCabinetMdl = null;
                this.Content = null;
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Number of rows currently bound to the list, not the search total. Returns 0 when there
        /// is no source or the source is not a collection of folder view models.
        /// </summary>
        public int FolderCount
        {
            get
            {
                if (this.lstFolders.ItemsSource == null)
                {
                    return 0;
                }
                ICollection<FolderViewModel> FolderItems = this.lstFolders.ItemsSource as ICollection<FolderViewModel>;
                if (FolderItems == null)
                {
                    return 0;
                }
                return FolderItems.Count;
            }
        }

        #endregion

        #region Generic Search Methods

        /// <summary>
        /// Reads the per-cabinet sort index from device settings. The key is built from the
        /// connection, the cabinet ID and a suffix; for example, ConnectTo "A" with cabinet 7 gives
        /// "A7SortIndexID". It falls back to the cabinet's default index when no value is saved or
        /// the read fails.
        /// </summary>
        private int GetSortIndexID()
        {
            try
            {
                string Key = $"{App.ConnectTo}{this.CurrentCabinetMdl.CabinetID}SortIndexID";
                return Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Key, this.CurrentCabinetMdl.DefaultIndex);
            }
            catch (Exception)
            {
                return this.CurrentCabinetMdl.DefaultIndex;
            }
        }

        /// <summary>
        /// Same lookup as GetSortIndexID but with the ReferenceIndexID suffix, falling back to the
        /// cabinet's reference index.
        /// </summary>
        private int GetReferenceIndexID()
        {
            try
            {
                string Key = $"{App.ConnectTo}{this.CurrentCabinetMdl.CabinetID}ReferenceIndexID";
                return Plugin.Settings.CrossSettings.Current.GetValueOrDefault(Key, this.CurrentCabinetMdl.ReferenceIndex);
            }
            catch (Exception)
            {
                return this.CurrentCabinetMdl.ReferenceIndex;
            }
        }

        /// <summary>
        /// Rows per page, read from settings; 50 if reading the setting throws.
        /// </summary>
        private int GetPageSize()
        {
            try
            {
                return Helpers.Settings.PageSizeForFolderList;
            }
            catch (Exception)
            {
                return 50;
            }
        }

        /// <summary>
        /// Search command prefix from settings that is prepended to the search text; the contains
        /// form is used if reading fails. DoSearch and the placeholder both read it, so they agree.
        /// </summary>
        private string GetSearchType()
        {
            try
            {
                return Helpers.Settings.SearchTypeForFolderList;
            }
            catch (Exception)
            {
                return "cmd:like:contains:";
            }
        }

        #endregion

        #region New Button Methods

        /// <summary>
        /// Fetches the next page without resetting paging, unlike the search box handlers.
        /// </summary>
        private void btnSearch_Clicked(object sender, EventArgs e)
        {
            this.DoSearch();
        }

        /// <summary>
        /// Add-folder button. It shows the overlay, asks the server which folder classes the user
        /// may add in this cabinet, and opens a new-folder page only if at least one is returned.
        /// The finally block hides the overlay on every path, including the early return.
        /// </summary>
        private async void txtSearch_CustomButton1Pressed()
        {
            try
            {
                this.ViewTapOut.IsVisible = true;
                //Check for Add Folder
                clsFolder fhandler = new clsFolder();
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }
                this.CancelSource = new CancellationTokenSource();
                var FolderClassesForAdd = await fhandler.GetFolderClassesAsync(App.ServerURL, App.Token, this.CancelSource.Token, this.CurrentCabinetMdl.CabinetID, enumRights.enumRights_Add);
                if (FolderClassesForAdd.Length == 0)
                {
                    await this.DisplayAlert(App.NameOfApp, "Your Galtarix SellaLix user account does not have create rights for this cabinet.", "Ok");
                    return;
                }
                var nextAdd = new IxbeLio.UI.Folder.AddEditFolderPage(IsNew: true);
                nextAdd.CabinetID = this.CurrentCabinetMdl.CabinetID;
                // FolderID 0 marks the page as creating a new folder.
                nextAdd.FolderID = 0;
                await this.Navigation.PushModalAsync(nextAdd);
            }
            catch (Exception ex)
            {
                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the folder action sheet and acts on the choice. Open pushes the document page, and
        /// Edit checks edit rights in the cabinet before opening the edit page. Favorite adds or
        /// removes a bookmark, and Route starts a workflow route. Close does nothing, and any other
        /// result opens the information page.
        /// </summary>
        private async void DisplayActionsMenu(FolderViewModel FolderViewMdl)
        {
            try
            {
                string Action = await this.DisplayActionSheet("Action", "Close", null, "Indexes", "Information", "Notes", "Trace", "Open", "Route", "Favorite", "Edit");
                switch (Action)
                {
                    case "Open":
                        IxbeLio.UI.Document.DocumentPage nextPage = new IxbeLio.UI.Document.DocumentPage(FolderViewMdl, 0, "");
                        await this.Navigation.PushAsync(nextPage);
                        break;

                    case "Edit":
                        clsFolder fhandler = new clsFolder();
                        if (this.CancelSource != null)
                        {
                            this.CancelSource.Dispose();
                            this.CancelSource = null;
                        }
                        this.CancelSource = new CancellationTokenSource();
                        var FolderClassesForEdit = await fhandler.GetFolderClassesAsync(App.ServerURL, App.Token, this.CancelSource.Token, this.CurrentCabinetMdl.CabinetID, enumRights.enumRights_Edit);
                        if (FolderClassesForEdit.Length == 0)
                        {
                            await this.DisplayAlert(App.NameOfApp, "Your Galtarix SellaLix user account does not have edit rights for this folder.", "Ok");
                            return;
                        }
                        var nextEdit = new IxbeLio.UI.Folder.AddEditFolderPage(IsNew: false);
                        nextEdit.CabinetID = FolderViewMdl.CabinetID;
                        nextEdit.FolderID = FolderViewMdl.FolderID;
                        await this.Navigation.PushModalAsync(nextEdit);
                        break;

                    case "Close":
                        break;

                    // Builds a favorite record for this folder; both its name and its default
                    // folder name come from the folder's default index.
                    case "Favorite":
                        if (this.CancelSource != null)
                        {
                            this.CancelSource.Dispose();
                            this.CancelSource = null;
                        }
                        this.CancelSource = new CancellationTokenSource();
                        FavoriteModel favMdl = new FavoriteModel()
                        {
                            CabinetID = FolderViewMdl.CabinetID,
                            FolderID = FolderViewMdl.FolderID,
                            DocumentID = 0,
                            Name = FolderViewMdl.DefaultIndex,
                            DefaultFolderName = FolderViewMdl.DefaultIndex,
                            Label = "Folder",
                            UserID = App.CabinetUserID,
                        };
                        clsFavorites favHandler = new clsFavorites();
                        // BookMarkID 0 means the folder is not yet a favorite, so the choice
                        // toggles: it adds a bookmark when the ID is 0 and removes the existing
                        // bookmark otherwise. The row's BookMarkID is not changed here.
                        if (FolderViewMdl.BookMarkID == 0)
                        {
                            int FavoriteID = await favHandler.AddFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, favMdl);
                            favMdl.ID = FavoriteID;
                            this.lstFolders.RaiseRefreshDataEvent();
                        }
                        else
                        {
                            await favHandler.RemoveFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, FolderViewMdl.BookMarkID);
                            favMdl.ID = 0;
                            this.lstFolders.RaiseRefreshDataEvent();
                        }
                        favHandler = null;
                        // Converts the record to a FavoriteViewModel through a JSON round trip,
                        // which copies the properties with matching names. The record, with its
                        // new ID or 0, is then broadcast as a FavoriteToggled message.
                        MessagingCenter.Send<FavoriteViewModel>((JsonConvert.DeserializeObject(JsonConvert.SerializeObject(favMdl), typeof(FavoriteViewModel))) as FavoriteViewModel, "FavoriteToggled");
                        break;

                    case "Route":
                        // Opens a new folder-type workflow route with this folder already added.
                        WorkflowNewRoute nextRoute = new WorkflowNewRoute(WorkflowNewRoute.RouteItemTypeEnum.Folder);
                        nextRoute.AddFolder(FolderViewMdl);
                        await this.Navigation.PushModalAsync(nextRoute);
                        break;

                    default:
                        // Maps the remaining sheet choices to an information tab, using Indexes
                        // for anything unmatched.
                        IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage TheTab;
                        switch (Action)
                        {
                            case "Indexes":
                                TheTab = IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes;
                                break;
                            case "Information":
                                TheTab = IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Information;
                                break;
                            case "Notes":
                                TheTab = IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Notes;
                                break;
                            case "Trace":
                                TheTab = IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Trace;
                                break;
                            default:
                                TheTab = IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes;
                                break;
                        }
                        IxbeLio.UI.Folder.FolderInformationPage nextInfoPage = new IxbeLio.UI.Folder.FolderInformationPage(this.CurrentCabinetMdl, FolderViewMdl, TheTab);
                        if ((App.IsSplitView))
                        {
                            ShowPageInDetails(nextInfoPage);
                        }
                        else
                        {
                            await this.Navigation.PushAsync(nextInfoPage);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Highlights the chosen folder green and clears the highlight from every other row,
        /// matching rows by FolderID only. The colour is set on the passed instance when a row with
        /// its ID is found. It then waits 10 ms before returning to the caller.
        /// </summary>
        private async Task SetSelectedFolder(FolderViewModel SelectedFolder)
        {
            try
            {
                if (this.lstFolders.ItemsSource != null)
                {
                    foreach (FolderViewModel Folder in (ObservableCollection<FolderViewModel>)this.lstFolders.ItemsSource)
                    {
                        if (Folder.FolderID != SelectedFolder.FolderID)
                        {
                            // Only rows that are not already transparent are reset, which avoids
                            // setting the colour on every row.
                            if (Folder.TheCellsBackGroundColor != Color.Transparent)
                            {
                                Folder.TheCellsBackGroundColor = Color.Transparent;
                            }
                            continue;
                        }
                        else
                        {
                            SelectedFolder.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
                        }
                    }
                }
                await Task.Delay(10);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps the saved sort direction to the column sent to the server. Ascending gives Idx1,
        /// any other value gives Idx2, and a failed read gives Idx1.
        /// </summary>
        private FolderSortOn GetSortOnColumn()
        {
            try
            {
                if (Helpers.Settings.SortDirectionForFolderList == "Ascending")
                {
                    return FolderSortOn.Idx1;
                }
                else
                {
                    return FolderSortOn.Idx2;
                }
            }
            catch (Exception)
            {
                return FolderSortOn.Idx1;
            }
        }

        /// <summary>
        /// Resets paging for a fresh search. It marks loading, rewinds to page 0, clears the total
        /// and binds a new empty collection, then fetches page 1 if asked. isLoading is set first
        /// so rows appearing during the rebind do not start a second fetch.
        /// </summary>
        public void SetupViewForFirstSearch(bool DoSearch = false)
        {
            try
            {
                this.isLoading = true;
                this.LastLoadedPage = 0;
                this.isFirstSearch = true;
                this.TotalFoldersFromSearchResults = 0;
                // A new collection is bound, so rows from the previous search leave the list at
                // once.
                this.fvms = new ObservableCollection<FolderViewModel>();
                this.lstFolders.ItemsSource = this.fvms;
                if (DoSearch)
                {
                    this.DoSearch();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Requests the next page when the last row comes into view. It skips the fetch when that
        /// row's index equals its FolderCount minus 1. For example, with 50 rows loaded, the 50th
        /// row appearing triggers page 2 unless that row's FolderCount is 50.
        /// </summary>
        private void lstFolders_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // isLoading is set before every page request and cleared once a page has been appended
            // or the request was cancelled or failed. This keeps scrolling during a fetch from
            // requesting the same page twice.
            if (this.isLoading) { return; }
            // With an empty list there is nothing to page from; the first page comes from
            // SetupViewForFirstSearch instead.
            if (fvms.Count == 0)
            {
                return;
            }
            FolderViewModel fvm = e.Item as FolderViewModel;
            if ((fvm == fvms[fvms.Count - 1]) &&
                (this.fvms.IndexOf(fvm) != fvm.FolderCount - 1))
            {
                this.isLoading = true;
                this.DoSearch();
            }
        }

        /// <summary>
        /// Fetches the next page of folders and appends it. The search text, or an empty string, is
        /// prefixed with the search type; for example, "cmd:like:contains:" plus "inv" gives
        /// "cmd:like:contains:inv".
        /// </summary>
        public async void DoSearch()
        {
            try
            {
                // Dims the content and shows the overlay with a loading message while the request
                // runs; the finally block undoes both.
                this.slMain.Opacity = 0.3;
                this.ViewTapOut.TapOutMessage = "Loading.";
                this.ViewTapOut.IsVisible = true;
                this.txtSearch.Unfocus();
                string SelectedSearchType = this.GetSearchType();
                string Criteria = String.IsNullOrWhiteSpace(this.txtSearch.Text) ? string.Empty : this.txtSearch.Text;
                Criteria = $"{SelectedSearchType}{Criteria}";
                // Example: with a total of 120 and a page size of 50, pages 1, 2 and 3 bring the
                // list to 120, and a further call returns here. On the first search the total is
                // still 0, so isFirstSearch lets the request through.
                if (fvms.Count >= this.TotalFoldersFromSearchResults && (!this.isFirstSearch))
                {
                    return;
                }
                this.isFirstSearch = false;
                this.LastLoadedPage++;
                // The sort and reference index IDs are read once and stamped on every folder in
                // this page, so each row displays the same two indexes.
                int CachedSortIndexID = GetSortIndexID();
                int CachedReferenceIndexID = GetReferenceIndexID();
                if (this.CancelSource != null)
                {
                    this.CancelSource.Dispose();
                    this.CancelSource = null;
                }
                this.CancelSource = new CancellationTokenSource();
                clsFolder fhandler = new clsFolder();
                // Sends the saved sort index and direction to the server along with the page
                // number and the page size.
                List<FolderModel> Folders = await fhandler.GetFoldersAsync(App.ServerURL, App.Token, this.CancelSource.Token, this.CurrentCabinetMdl.CabinetID, Criteria, this.LastLoadedPage, GetPageSize(), CachedSortIndexID, this.GetSortOnColumn());
                foreach (FolderModel mdl in Folders)
                {
                    mdl.CabinetInfo = this.CurrentCabinetMdl;
                    mdl.DisplayIndexA = CachedSortIndexID;
                    mdl.DisplayIndexB = CachedReferenceIndexID;
                }
                foreach (FolderModel fmdl in Folders)
                {
                    // Each model becomes a FolderViewModel through a JSON round trip that copies
                    // the properties with matching names.
                    this.fvms.Add(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(fmdl), typeof(FolderViewModel)) as FolderViewModel);
                }
                this.lstFolders.RaiseEndRefreshEvent();
                // The search total is read from the first row's TotalFolderCount.
                if (this.fvms.Count > 0)
                {
                    this.TotalFoldersFromSearchResults = this.fvms[0].TotalFolderCount;
                }
                this.isLoading = false;
            }
            catch (OperationCanceledException)
            {
                //Swallow this message, it is to be expected
                this.isLoading = false;
            }
            catch (Exception ex)
            {
                this.isLoading = false;
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                // Clears the pull-to-refresh spinner, the dimming and the overlay on every exit
                // path, including the early return above.
                this.lstFolders.IsRefreshing = false;
                this.slMain.Opacity = 1.0;
                this.ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Highlights the folder and pushes its document page without animation, passing on the
        /// login manager. A null folder returns after the highlight step.
        /// </summary>
        private async void OpenFolder(FolderViewModel FolderToOpen)
        {
            try
            {
                await this.SetSelectedFolder(FolderToOpen);
                if (FolderToOpen == null)
                {
                    return;
                }
                IxbeLio.UI.Document.DocumentPage nextPage = new IxbeLio.UI.Document.DocumentPage(FolderToOpen, 0, "");
                nextPage.iml = this.iml;
                await this.Navigation.PushAsync(nextPage, false);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Opens the tapped row. OpenFolder is not awaited, so its errors are alerted inside it,
        /// not here.
        /// </summary>
        private async void lstFolders_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }
                FolderViewModel fvm = e.Item as FolderViewModel;
                OpenFolder(fvm);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows the cabinet name as breadcrumb when settings allow it, and builds the search
        /// placeholder from the search type. The two known prefixes become Contains or Starts With,
        /// and any other value is shown as it stands. On error the breadcrumb is hidden and the
        /// placeholder omits the type.
        /// </summary>
        private void SetBreadCrumbsAndFoldeSearchPlaceHolder()
        {
            try
            {
                this.lblBreadCrumbs.Text = this.CurrentCabinetMdl.Name;
                this.lblBreadCrumbs.IsVisible = Helpers.Settings.FolderBreadCrumbsIsVisible;
                string SelectedType = this.GetSearchType();
                if (SelectedType == "cmd:like:contains:")
                {
                    SelectedType = "Contains";
                }
                else if (SelectedType == "cmd:like:startswith:")
                {
                    SelectedType = "Starts With";
                }
                this.txtSearch.Placeholder = $"Folder Index {SelectedType}";
            }
            catch (Exception)
            {
                this.lblBreadCrumbs.IsVisible = false;
                this.txtSearch.Placeholder = $"Folder Index";
            }
        }
        #endregion

    }
}
