/*
 * Runs a search screen. The user types text, picks which kinds of match to run and sets a result
 * limit, and DoSearch sends these to the server search call. It fills one observable list with
 * folder rows, then document-title rows, then full-text rows. Tapping a row opens it, and per-row
 * messages open either an information page or an action sheet whose choices depend on the row type
 * and, for title rows, on checkout state. Control handlers are attached in OnAppearing and removed
 * in OnDisappearing, and two global events keep listed rows in step with folder edits and
 * checkouts. CancelSource is shared by the search, the document lookup and the favorite calls, and
 * the tap-out overlay cancels whichever source is stored last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace IxbeLio.UI.Search
{
    public partial class SearchPage : ContentPage
    {
        /// <summary>
        /// Its Text doubles as the open or closed state of the advanced settings grid: "+++" means
        /// the grid is hidden and "---" means it is shown. Every path that shows or hides the grid
        /// also sets this text, so the next press picks the right branch.
        /// </summary>
        ToolbarItem mnuItmAdvItems;
        /// <summary>
        /// Toolbar entry that toggles the hamburger menu through OpenMenuView once AddHandlers has
        /// wired it.
        /// </summary>
        ToolbarItem mnuItmMenu;

        /// <summary>
        /// Host that can show a page in the details pane of a split view. ShowPageInDetails does
        /// nothing while this is null, and OpenItem passes it on to the folder page it opens.
        /// </summary>
        public ILoginManager iml;
        /// <summary>
        /// Source for the cancellable server call in progress. DoSearch, the document lookup and
        /// the favorite actions each store a new one here, and the tap-out overlay cancels whatever
        /// is stored. DoSearch disposes and clears it only when a search completes without an
        /// exception.
        /// </summary>
        System.Threading.CancellationTokenSource CancelSource = null;

        /// <summary>
        /// Builds the page: applies the shared page style and, on Android, sets the title icon and,
        /// in split view, shows the custom navigation bar tied to this page. It then restores the
        /// saved search settings into the switches and limit box and adds the two toolbar items.
        /// Their Clicked handlers are attached later in AddHandlers, not here.
        /// </summary>
        public SearchPage()
        {
            InitializeComponent();

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));

                if (App.IsSplitView)
                {
                    // The navigation bar raises settings and menu requests, which AddHandlers
                    // routes to SettingsClicked and OpenMenuView.
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                }
            }

            // Must run after InitializeComponent, because it writes to the switches and the limit
            // entry created there.
            this.GetLastSettings();

            // The "+++" text is the starting state of the advanced grid toggle, matching a grid
            // that is not yet shown.
            this.mnuItmAdvItems = new ToolbarItem { Text = "+++", IconImageSource = ImageSource.FromFile("settings.png") };
            this.mnuItmMenu = new ToolbarItem { Text = "Menu", IconImageSource = ImageSource.FromFile("menu.png") };

            ToolbarItems.Add(mnuItmAdvItems);
            ToolbarItems.Add(mnuItmMenu);

            // These global subscriptions are made once per page instance here. They are not part
            // of the AddHandlers and RemoveHandlers pair; Dispose removes them.
            IxbeLio.Common.GlobalEvents.FolderEditEvent += GlobalEvents_FolderEditEvent;
            IxbeLio.Common.GlobalEvents.DocumentCheckOutActionEvent += GlobalEvents_DocumentCheckOutActionEvent;
        }

        /// <summary>
        /// Detaches the two global events subscribed in the constructor and then every control
        /// handler. Any error during teardown is caught, so no exception leaves this method.
        /// </summary>
        public void Dispose()
        {
            try
            {
                IxbeLio.Common.GlobalEvents.FolderEditEvent -= GlobalEvents_FolderEditEvent;
                IxbeLio.Common.GlobalEvents.DocumentCheckOutActionEvent -= GlobalEvents_DocumentCheckOutActionEvent;
                RemoveHandlers();
            }
            catch (Exception) { }
        }

        #region Public Methods

        /// <summary>
        /// Sets the bookmark id on the first result row whose cabinet, folder and document ids
        /// match the favorite, so a favorite added or removed elsewhere shows on this list. An id
        /// of 0, as this page broadcasts after a removal, clears the mark. Nothing happens with no
        /// list or no matching row, and errors are swallowed.
        /// </summary>
        public void FavoriteToggled(IxbeLio.ViewModels.FavoriteViewModel Favorite)
        {
            try
            {
                // The cast yields null when the list source is some other collection type; the
                // exception that follows is swallowed by the catch.
                if (lstSearchResults.ItemsSource != null)
                {
                    IxbeLio.ViewModels.SearchResultsViewModel FilteredSearchItem = (lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>)
                                                                                .FirstOrDefault(i => i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID && i.DocumentID == Favorite.DocumentID);
                    if (FilteredSearchItem != null)
                    {
                        FilteredSearchItem.BookmarkID = Favorite.ID;
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Toggles the advanced settings grid from the toolbar, using the button text as the state.
        /// Showing fades the results list out before fading the grid in. Hiding brings the list
        /// back first, then fades the grid out and hides it. Each 500 ms fade is awaited in turn,
        /// so a full toggle takes about one second.
        /// </summary>
        private async void mnuItmAdvItems_Clicked(object sender, EventArgs e)
        {
            if (mnuItmAdvItems.Text == "+++")
            {
                #region Fade Items And Settings In

                await lstSearchResults.FadeTo(0, 500, Easing.Linear);

                // The grid starts transparent so it fades in from nothing rather than appearing at
                // full opacity.
                grdAdvanced.Opacity = 0;
                grdAdvanced.IsVisible = true;
                await grdAdvanced.FadeTo(1, 500, Easing.Linear);
                #endregion

                mnuItmAdvItems.Text = "---";
            }
            else
            {
                #region Fade Items And Settings Out

                await lstSearchResults.FadeTo(1, 500, Easing.Linear);
                await grdAdvanced.FadeTo(0, 500, Easing.Linear);
                grdAdvanced.IsVisible = false;
                // The hidden grid is left at full opacity; the show branch sets it back to 0
                // before fading it in.
                grdAdvanced.Opacity = 1;
                #endregion

                mnuItmAdvItems.Text = "+++";
            }
        }

        /// <summary>
        /// Refreshes a folder row's two display names after a folder edit. The work is queued onto
        /// the main thread, where the bound list's rows are changed. Errors inside the queued work
        /// are swallowed.
        /// </summary>
        private void GlobalEvents_FolderEditEvent(int CabinetID, int FolderID)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // Only a folder row with the same cabinet and folder id is updated. If no such
                    // row is listed, no server call is made.
                    if (lstSearchResults.ItemsSource != null && (lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>).Count > 0)
                    {
                        var FoundSearchItem = (lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>)
                                                                 .FirstOrDefault(i => i.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder &&
                                                                                      i.CabinetID == CabinetID &&
                                                                                      i.FolderID == FolderID);
                        if (FoundSearchItem != null)
                        {
                            // Both server calls use CancellationToken.None, so the tap-out overlay
                            // cannot stop this refresh.
                            var FolderDataModel = await new global::Cabinet.Portable.clsFolder().GetFolderAsync(App.ServerURL, App.Token, System.Threading.CancellationToken.None, CabinetID, FolderID);
                            await FolderDataModel.PopulateCabinetInfo(App.ServerURL, App.Token, System.Threading.CancellationToken.None, null);

                            // The default and reference indexes become the row's two display
                            // lines, matching how DoSearch filled them from DefaultFolderName and
                            // ReferenceFolderName.
                            FoundSearchItem.DisplayName = FolderDataModel.DefaultIndex;
                            FoundSearchItem.DisplayName2 = FolderDataModel.ReferenceIndex;
                        }
                    }
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Returning true consumes the hardware back press. Instead of leaving the page, the press
        /// toggles the hamburger menu.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            this.OpenMenuView(null, null);
            return true;
        }

        /// <summary>
        /// Sends a selected list item to OpenItem. A selection that is not a search-result row
        /// becomes null, which OpenItem ignores.
        /// </summary>
        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var SelectedSearchResultsItem = e.SelectedItem as IxbeLio.ViewModels.SearchResultsViewModel;
            this.OpenItem(SelectedSearchResultsItem);
        }

        /// <summary>
        /// Sends a selected item to ShowItemInformation, which opens its information page.
        /// </summary>
        void Handle_InfoItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var SelectedSearchResultsItem = e.SelectedItem as IxbeLio.ViewModels.SearchResultsViewModel;
            this.ShowItemInformation(SelectedSearchResultsItem);
        }

        /// <summary>
        /// Copies a document checkout, check-in or undo onto the status of a matching non-folder
        /// row. Rows are matched by cabinet and document id only, and only the first match changes.
        /// DoSearch adds title rows before full-text rows, so for a document listed both ways the
        /// title row is the one updated. Errors are shown in an alert.
        /// </summary>
        private async void GlobalEvents_DocumentCheckOutActionEvent(IxbeLio.Common.GlobalEvents.CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            try
            {
                // With no results listed there is nothing to update.
                if (lstSearchResults.ItemsSource == null)
                {
                    return;
                }

                var FoundSearchItem = (lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>)
                                        .FirstOrDefault(i => (i.ItemType != IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder && i.CabinetID == CabinetID && i.DocumentID == DocumentID));
                // Check-in and checkout both store the status sent with the event, and undo resets
                // the row to status 0. Any other action changes nothing.
                switch (CheckoutAction)
                {
                    case IxbeLio.Common.GlobalEvents.CheckoutActionEnum.Checkin:
                        if (FoundSearchItem != null)
                        {
                            FoundSearchItem.StatusID = ActionStatusID;
                        }
                        break;
                    case IxbeLio.Common.GlobalEvents.CheckoutActionEnum.Checkout:
                        if (FoundSearchItem != null)
                        {
                            FoundSearchItem.StatusID = ActionStatusID;
                        }
                        break;
                    case IxbeLio.Common.GlobalEvents.CheckoutActionEnum.UndoCheckout:
                        if (FoundSearchItem != null)
                        {
                            FoundSearchItem.StatusID = 0;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (System.Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Takes focus off the search entry, then flips the hamburger menu between shown and
        /// hidden. It serves the toolbar item, the navigation bar and the back button. Errors are
        /// swallowed.
        /// </summary>
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                txtSearch.SetFocusOnEntry(false);
                if (!HamburgerMenu.IsVisible)
                {
                    HamburgerMenu.IsVisible = true;
                }
                else
                {
                    HamburgerMenu.IsVisible = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Resets the page when the search is cancelled. In split view the details pane gets a
        /// blank page. Each row's commands are removed before the list is cleared and detached. The
        /// results list and the advanced grid then return to their collapsed state, with the toggle
        /// text set back to "+++".
        /// </summary>
        private async void txtSearch_CancelPressed()
        {
            try
            {
                if (App.IsSplitView)
                {
                    this.ShowPageInDetails(new ContentPage() { Content = new Label() { Text = "" } });
                }

                #region Clear Search Results

                if (lstSearchResults.ItemsSource != null)
                {
                    var CurrentItems = lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>;
                    // Commands are removed from each row while the collection still holds the
                    // rows; clearing first would leave nothing to iterate.
                    foreach (var Item in CurrentItems)
                    {
                        Item.RemoveCommands();
                    }

                    CurrentItems.Clear();
                    CurrentItems = null;
                }

                // The source is set to null even when it was already null, so the list always ends
                // empty.
                lstSearchResults.ItemsSource = null;

                #endregion

                #region Fade Items And Settings Out

                // The list may have been faded out by the advanced toggle, so it is brought back
                // before the grid is hidden.
                await lstSearchResults.FadeTo(1, 500, Easing.Linear);
                await grdAdvanced.FadeTo(0, 500, Easing.Linear);
                grdAdvanced.IsVisible = false;
                grdAdvanced.Opacity = 1;
                #endregion

                mnuItmAdvItems.Text = "+++";

            }
            catch (Exception) { }
        }

        /// <summary>
        /// The entry's search key runs the same search as the search icon and pull-to-refresh.
        /// </summary>
        private void txtSearch_SearchPressed()
        {
            DoSearch();
        }

        /// <summary>
        /// Shows a page in the split view's details pane through iml, passing true as the second
        /// argument. When iml is null the call is skipped and nothing is shown. Failures appear in
        /// an alert.
        /// </summary>
        private async void ShowPageInDetails(Page ThePage)
        {
            try
            {
                if (iml != null)
                {
                    iml.SetDetailsPage(ThePage, true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Raised by the navigation bar's settings request. It performs the same fade toggle as the
        /// toolbar button and reads and writes the same button text, so both controls stay in step.
        /// </summary>
        private async void SettingsClicked()
        {
            #region Settings Item Clicked

            if (mnuItmAdvItems.Text == "+++")
            {
                #region Fade Items And Settings In

                await lstSearchResults.FadeTo(0, 500, Easing.Linear);

                grdAdvanced.Opacity = 0;
                grdAdvanced.IsVisible = true;
                await grdAdvanced.FadeTo(1, 500, Easing.Linear);
                #endregion

                mnuItmAdvItems.Text = "---";
            }
            else
            {
                #region Fade Items And Settings Out

                await lstSearchResults.FadeTo(1, 500, Easing.Linear);
                await grdAdvanced.FadeTo(0, 500, Easing.Linear);
                grdAdvanced.IsVisible = false;
                grdAdvanced.Opacity = 1;
                #endregion

                mnuItmAdvItems.Text = "+++";
            }
            #endregion
        }

        /// <summary>
        /// Saves the three search-type switches and the result limit, and rewrites the limit box
        /// with the value saved. A limit that is blank, not a number, or below 1 becomes 10; one
        /// above 1000 becomes 50. For example, "abc" and "0" are saved as 10, "250" stays 250, and
        /// "5000" is saved as 50. If saving throws, the defaults are written instead: folder and
        /// title search on, text search off, limit 50.
        /// </summary>
        private void SetLastSettings()
        {
            #region Save Search Settings

            try
            {
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoFolderIndexSearchIsToggled", swDoFolderIndexSearch.IsToggled);
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoDocumentTitleSearchIsToggled", swDoDocumentTitleSearch.IsToggled);
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoDocumentTextSearchIsToggled", swDoDocumentTextSearch.IsToggled);

                // TryParse sets the value to 0 on failure, so a non-number reaches the below-1
                // branch and becomes 10.
                int LimitRes = -1;
                int.TryParse(txtLimitResults.Text, out LimitRes);
                if (LimitRes < 1)
                {
                    LimitRes = 10;
                    txtLimitResults.Text = "10";
                }
                // After the first check the value is at least 1, so only the upper bound of 1000
                // can trigger this branch.
                if (LimitRes < 1 || LimitRes > 1000)
                {
                    LimitRes = 50;
                    txtLimitResults.Text = "50";
                }

                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_txtLimitResultsValue", LimitRes);
            }
            catch (Exception)
            {
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoFolderIndexSearchIsToggled", true);
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoDocumentTitleSearchIsToggled", true);
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_swDoDocumentTextSearchIsToggled", false);
                Plugin.Settings.CrossSettings.Current.AddOrUpdateValue("Search_txtLimitResultsValue", 50);
            }
            #endregion
        }

        /// <summary>
        /// Loads the saved switches and limit into the controls. When nothing is saved, the
        /// defaults are folder and title search on, text search off and a limit of 50. A stored
        /// limit outside 1 to 1000 is shown as 50, so 2000 becomes 50. If reading fails, the same
        /// defaults are applied directly to the controls.
        /// </summary>
        private void GetLastSettings()
        {
            #region Display Last Search Settings

            try
            {
                bool swdofolderindexsearch = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Search_swDoFolderIndexSearchIsToggled", true);
                bool swdodocumenttitlesearch = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Search_swDoDocumentTitleSearchIsToggled", true);
                bool swdodocumenttextsearch = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Search_swDoDocumentTextSearchIsToggled", false);
                int txtLimitResultsValue = Plugin.Settings.CrossSettings.Current.GetValueOrDefault("Search_txtLimitResultsValue", 50);

                swDoFolderIndexSearch.IsToggled = swdofolderindexsearch;
                swDoDocumentTitleSearch.IsToggled = swdodocumenttitlesearch;
                swDoDocumentTextSearch.IsToggled = swdodocumenttextsearch;

                if (txtLimitResultsValue < 1 || txtLimitResultsValue > 1000)
                {
                    txtLimitResultsValue = 50;
                }
                txtLimitResults.Text = txtLimitResultsValue.ToString();
            }
            catch (Exception)
            {
                swDoFolderIndexSearch.IsToggled = true;
                swDoDocumentTitleSearch.IsToggled = true;
                swDoDocumentTextSearch.IsToggled = false;
                txtLimitResults.Text = "50";
            }
            #endregion
        }

        /// <summary>
        /// Cancels the stored call when the user taps the loading overlay; with no stored source
        /// nothing happens. During a search, an OperationCanceledException raised by the search
        /// call ends quietly in DoSearch's matching catch.
        /// </summary>
        private void ViewTapOut_TapOutRequested()
        {
            try
            {
                if (CancelSource != null)
                {
                    CancelSource.Cancel();
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Add/Remove Event Handlers

        /// <summary>
        /// Attaches every control handler and the two MessagingCenter subscriptions, and runs from
        /// OnAppearing each time the page shows. RemoveHandlers undoes each of these in
        /// OnDisappearing, so every handler is attached once per visible period. Errors are
        /// swallowed.
        /// </summary>
        public void AddHandlers()
        {
            try
            {
                #region TapOutView

                // The overlay's own handlers are attached before this page listens for its tap-out
                // request.
                ViewTapOut.AddHandlers();
                ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
                #endregion

                #region mnuItmMenu

                mnuItmMenu.Clicked += this.OpenMenuView;
                mnuItmAdvItems.Clicked += mnuItmAdvItems_Clicked;
                #endregion

                #region MyNavBar

                MyNavBar.OpenSettingsRequested += SettingsClicked;
                MyNavBar.OpenMenuRequested += OpenMenuView;
                #endregion

                #region HamburgerMenu

                HamburgerMenu.AddHandlers();
                #endregion

                #region txtSearch
                txtSearch.AddHandlers();
                txtSearch.SearchPressed += txtSearch_SearchPressed;
                txtSearch.CancelPressed += txtSearch_CancelPressed;

                #endregion

                #region lstSearchResults

                lstSearchResults.ItemTapped += lstSearchResults_OnItemTapped;
                // Pull-to-refresh reruns the search. DoSearch is async void and returns to this
                // lambda at its first incomplete await, so IsRefreshing is cleared without waiting
                // for results; the loading overlay covers the rest.
                lstSearchResults.RefreshCommand = new Command(() =>
                {
                    this.DoSearch();
                    this.lstSearchResults.IsRefreshing = false;
                });
                // Messages sent by a SearchResultsViewModel open the information page or the
                // action sheet for that row. Both subscriptions are keyed on this page, so
                // RemoveHandlers can unsubscribe exactly these two.
                Xamarin.Forms.MessagingCenter.Subscribe<IxbeLio.ViewModels.SearchResultsViewModel>(this, "ShowItemInformation", (sender) =>
                {
                    var selectedCell = sender as IxbeLio.ViewModels.SearchResultsViewModel;
                    SearchPageListViewCell_InfoRequested(selectedCell);
                });
                Xamarin.Forms.MessagingCenter.Subscribe<IxbeLio.ViewModels.SearchResultsViewModel>(this, "ShowItemMenu", (sender) =>
                {
                    var selectedCell = sender as IxbeLio.ViewModels.SearchResultsViewModel;
                    SearchPageListViewCell_IconTapped(selectedCell);
                });

                try
                {
                    // Focus goes to the search box only when there are no results to look at: no
                    // list, or an empty one. The inner catch covers a list source of another type,
                    // where the cast yields null.
                    var CurrentItems = this.lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>;

                    if (lstSearchResults.ItemsSource == null || CurrentItems.Count <= 0)
                    {
                        txtSearch.SetFocusOnEntry();
                    }
                }
                catch (Exception) { }

                #endregion
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Detaches everything AddHandlers attached. Each control is checked for null and errors
        /// are swallowed, so this can run both on disappearing and from Dispose.
        /// </summary>
        public void RemoveHandlers()
        {
            try
            {
                #region TapOutView

                if (ViewTapOut != null)
                {
                    ViewTapOut.RemoveHandlers();
                    ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
                }
                #endregion

                #region mnuItmAdvItems

                if (mnuItmAdvItems != null)
                {
                    mnuItmAdvItems.Clicked -= mnuItmAdvItems_Clicked;
                }
                #endregion

                #region mnuItmMenu

                if (mnuItmMenu != null)
                {
                    mnuItmMenu.Clicked -= this.OpenMenuView;
                }
                #endregion

                #region MyNavBar

                if (MyNavBar != null)
                {
                    MyNavBar.OpenSettingsRequested -= SettingsClicked;
                    MyNavBar.OpenMenuRequested -= OpenMenuView;
                }
                #endregion

                #region lstSearchResults

                if (lstSearchResults != null)
                {
                    // Clearing the refresh command drops the lambda that captures this page.
                    lstSearchResults.RefreshCommand = null;
                    lstSearchResults.ItemTapped -= lstSearchResults_OnItemTapped;
                }
                #endregion

                #region HamburgerMenu

                if (HamburgerMenu != null)
                {
                    HamburgerMenu.RemoveHandlers();
                }
                #endregion

                #region txtSearch
                if (txtSearch != null)
                {
                    txtSearch.SearchPressed -= txtSearch_SearchPressed;
                    txtSearch.CancelPressed -= txtSearch_CancelPressed;
                    txtSearch.RemoveHandlers();
                }

                #endregion

                Xamarin.Forms.MessagingCenter.Unsubscribe<IxbeLio.ViewModels.SearchResultsViewModel>(this, "ShowItemInformation");
                Xamarin.Forms.MessagingCenter.Unsubscribe<IxbeLio.ViewModels.SearchResultsViewModel>(this, "ShowItemMenu");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handlers live only while the page is on screen: they are attached here and removed in
        /// OnDisappearing.
        /// </summary>
        protected override void OnAppearing()
        {
            this.AddHandlers();

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            this.RemoveHandlers();

            base.OnDisappearing();
        }

        /// <summary>
        /// Search icon tap. DoSearch shows its own errors in an alert.
        /// </summary>
        void OnTapSearchImage(object sender, EventArgs args)
        {
            try
            {
                this.DoSearch();
            }
            catch (Exception ex)
            {
                this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Runs a search and replaces the results list. Blank input stops with an alert; before
        /// that, split view has already blanked the details pane. Otherwise it saves the settings,
        /// dims the page behind the loading overlay and builds the input model. It then awaits the
        /// server search under CancelSource and lists folders, then document titles, then full-text
        /// hits, each group sorted by name. The finally restores the page whether the search
        /// succeeds, fails or is cancelled.
        /// </summary>
        private async void DoSearch()
        {
            try
            {
                if (App.IsSplitView)
                {
                    // A blank page replaces whatever the details pane was showing from the
                    // previous result.
                    this.ShowPageInDetails(new ContentPage() { Content = new Label() { Text = "" } });
                }

                if (string.IsNullOrWhiteSpace(txtSearch.Text))
                {
                    await DisplayAlert(App.NameOfApp, "Please enter a search value.", "Ok");
                    return;
                }

                this.txtSearch.SetFocusOnEntry(false);

                #region Save Search Settings

                // Runs before the model is built. On its normal path it rewrites the limit box to
                // a number from 1 to 1000, which Convert.ToInt32 below then reads.
                this.SetLastSettings();
                #endregion

                // Brings the list back to full opacity in case the advanced toggle had faded it
                // out.
                await lstSearchResults.FadeTo(1, 500, Easing.Linear);

                #region New Search Functionality

                // Dimming the main layout and showing the overlay marks the search as running;
                // tapping the overlay cancels it through CancelSource.
                slMain.Opacity = 0.3;
                ViewTapOut.TapOutMessage = "Loading.";
                ViewTapOut.IsVisible = true;

                txtSearch.Unfocus();
                // The advanced grid is hidden directly and the toggle text is reset, so the
                // toolbar button's next press shows the grid again.
                grdAdvanced.IsVisible = false;
                mnuItmAdvItems.Text = "+++";

                txtSearch.Unfocus();

                #region Setup Cancellation
                // Each search gets a fresh source, and the overlay's tap-out cancels this one.
                CancelSource = new System.Threading.CancellationTokenSource();
                #endregion
                // Fuzzy, phonetic and keyword matching are always off here; only the cabinet
                // string, the search text, the three switches and the limit vary.
                var SrchModel = new global::Cabinet.Portable.Models.Search.SearchModel.SearchInputModel()
                {
                    CabinetSearchString = this.txtSearchCabinetString.Text,
                    ItemSearchString = txtSearch.Text,
                    DoFolderSearch = swDoFolderIndexSearch.IsToggled,
                    DoDocumentFTSSearch = swDoDocumentTextSearch.IsToggled,
                    DoDocumentTitleSearch = swDoDocumentTitleSearch.IsToggled,
                    FuzzyEnabled = false,
                    FuzzySensitivity = 0,
                    LimitHits = (Convert.ToInt32(txtLimitResults.Text)),
                    PhonicEnabled = false,
                    SearchKeyWords = false
                };

                global::Cabinet.Portable.clsSearch Search = new global::Cabinet.Portable.clsSearch();
                // If the search call throws OperationCanceledException after a tap-out, the catch
                // below swallows it and the previous list stays in place.
                var SearchResults = await Search.DoSearchAsync(App.ServerURL, App.Token, CancelSource.Token, SrchModel);
                // Each group is sorted alphabetically on its own, and the groups are then joined
                // in the fixed order folders, titles, full text. The OrderBy queries run when the
                // loops below enumerate them.
                var FTSItems = SearchResults.DocumentText.OrderBy(item => item.Title);
                var DocItems = SearchResults.DocumentTitle.OrderBy(item => item.Title);
                var FolderItems = SearchResults.FolderIndexes.OrderBy(item => item.DefaultFolderName);

                // A new collection is built each time, so the list gets a fresh source rather than
                // having its old rows edited.
                var CombinedSearchItems = new System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>();

                #region Populate List From Folder Information

                foreach (var CurrentFolderIndex in FolderItems)
                {
                    // Folder rows carry both folder names and no document id or extension.
                    CombinedSearchItems.Add(new IxbeLio.ViewModels.SearchResultsViewModel()
                    {
                        ItemType = IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder,
                        DisplayName = CurrentFolderIndex.DefaultFolderName,
                        DisplayName2 = CurrentFolderIndex.ReferenceFolderName,
                        CabinetID = CurrentFolderIndex.CabinetID,
                        FolderID = CurrentFolderIndex.FolderID,
                        StatusID = CurrentFolderIndex.StatusID,
                        BookmarkID = CurrentFolderIndex.BookmarkID
                    });
                }
                #endregion
                #region Populate List From Document Information

                foreach (var CurrentDocumentIndex in DocItems)
                {
                    // Title rows show the document title with an empty second line.
                    CombinedSearchItems.Add(new IxbeLio.ViewModels.SearchResultsViewModel()
                    {
                        ItemType = IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.DocTitle,
                        DisplayName = CurrentDocumentIndex.Title,
                        DisplayName2 = "",
                        CabinetID = CurrentDocumentIndex.CabinetID,
                        FolderID = CurrentDocumentIndex.FolderID,
                        DocumentID = CurrentDocumentIndex.DocumentID,
                        Extension = CurrentDocumentIndex.Extension,
                        StatusID = CurrentDocumentIndex.StatusID,
                        BookmarkID = CurrentDocumentIndex.BookmarkID
                    });
                }
                #endregion
                #region Populate List From Document Text

                foreach (var CurrentDocumentText in FTSItems)
                {
                    // Full-text rows are filled the same way as title rows and differ only in
                    // ItemType.
                    CombinedSearchItems.Add(new IxbeLio.ViewModels.SearchResultsViewModel()
                    {
                        ItemType = IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.FTS,
                        DisplayName = CurrentDocumentText.Title,
                        DisplayName2 = "",
                        CabinetID = CurrentDocumentText.CabinetID,
                        FolderID = CurrentDocumentText.FolderID,
                        DocumentID = CurrentDocumentText.DocumentID,
                        Extension = CurrentDocumentText.Extension,
                        StatusID = CurrentDocumentText.StatusID,
                        BookmarkID = CurrentDocumentText.BookmarkID
                    });
                }
                #endregion

                // Assigning the new collection replaces the whole list at once.
                this.lstSearchResults.ItemsSource = CombinedSearchItems;

                //Scroll to Top Of List
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    // On Android only, the first row is scrolled into view without animation. An
                    // empty result skips the scroll because there is no row to target.
                    if (CombinedSearchItems != null && CombinedSearchItems.Count > 0)
                    {
                        lstSearchResults.ScrollTo(CombinedSearchItems[0], ScrollToPosition.End, false);
                    }
                }

                #region Cleanup

                // Reached only when the search completes; on cancellation or error the source is
                // left in the field.
                CancelSource.Dispose();
                CancelSource = null;
                #endregion
                #endregion
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                // Runs on every path, including the blank-input return, restoring the dimmed
                // layout and hiding the overlay.
                slMain.Opacity = 1;
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Opens a tapped row according to its type. A folder row pushes a document list page for
        /// that folder and hands on iml. A title row opens a preview that includes the title, and a
        /// full-text row opens a preview without one. Previews go to the details pane in split view
        /// and are pushed otherwise. The folder page is always pushed, after a null page is passed
        /// to the details host in split view. Null rows are ignored, and errors show an alert.
        /// </summary>
        private async void OpenItem(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            try
            {
                if (SelectedSearchResultsItem == null)
                {
                    return;
                }

                // Highlights the chosen row and clears every other highlight before anything is
                // opened.
                await SetSelectedSearchItem(SelectedSearchResultsItem);

                if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder)
                {
                    IxbeLio.UI.Document.DocumentPage NP_DocPage = new IxbeLio.UI.Document.DocumentPage(new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                    }, 0);
                    NP_DocPage.iml = iml;

                    if (App.IsSplitView)
                    {
                        ShowPageInDetails(null);
                    }
                    await this.Navigation.PushAsync(NP_DocPage);
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.DocTitle)
                {
                    IxbeLio.UI.Document.DocPreviewPage NP_DocPrev = new IxbeLio.UI.Document.DocPreviewPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID,
                        Title = SelectedSearchResultsItem.DisplayName
                    });

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocPrev);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocPrev);
                    }
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.FTS)
                {                    
                    IxbeLio.UI.Document.DocPreviewPage NP_DocPrev = new IxbeLio.UI.Document.DocPreviewPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    });

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocPrev);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocPrev);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                return;
            }
        }

        /// <summary>
        /// A null event, or a tapped item that is not a search-result row, ends with no action; the
        /// second case stops at OpenItem's null check.
        /// </summary>
        void lstSearchResults_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            var SelectedSearchResultsItem = e.Item as IxbeLio.ViewModels.SearchResultsViewModel;
            this.OpenItem(SelectedSearchResultsItem);
        }

        /// <summary>
        /// Marks the chosen row. Each row with the same cabinet, folder and document ids gets the
        /// highlight colour, and every other row is set transparent, written only when it is not
        /// already transparent. Because matching uses all three ids, a document's title row and
        /// full-text row are highlighted together. The short delay yields before the caller goes on
        /// to navigate. Errors are swallowed.
        /// </summary>
        private async System.Threading.Tasks.Task SetSelectedSearchItem(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchItem)
        {
            try
            {
                var CurrentItems = this.lstSearchResults.ItemsSource as System.Collections.ObjectModel.ObservableCollection<IxbeLio.ViewModels.SearchResultsViewModel>;

                #region Reset Backgrounds of Tapped Icons
                if (CurrentItems != null)
                {
                    foreach (var CurrentSearchItem in CurrentItems)
                    {
                        if (CurrentSearchItem.CabinetID == SelectedSearchItem.CabinetID && CurrentSearchItem.FolderID == SelectedSearchItem.FolderID && CurrentSearchItem.DocumentID == SelectedSearchItem.DocumentID)
                        {
                            CurrentSearchItem.TheCellsBackGroundColor = Xamarin.Forms.Color.FromHex("#D8F2C9");
                        }
                        else
                        {
                            if (CurrentSearchItem.TheCellsBackGroundColor != Xamarin.Forms.Color.Transparent)
                            {
                                CurrentSearchItem.TheCellsBackGroundColor = Xamarin.Forms.Color.Transparent;
                            }
                        }
                    }
                }
                #endregion

                await System.Threading.Tasks.Task.Delay(10);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the information page for a row. A folder row gets the folder information page,
        /// starting on its indexes view and built from a cabinet model holding only the cabinet id.
        /// Title and full-text rows both get the document information page, starting on its
        /// information view. In split view the page goes to the details pane; otherwise it is
        /// pushed. Errors show an alert.
        /// </summary>
        private async void ShowItemInformation(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            try
            {
                await SetSelectedSearchItem(SelectedSearchResultsItem);

                if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder)
                {
                    var CabinetDataModel = new global::Cabinet.Portable.Models.CabinetModel();
                    CabinetDataModel.CabinetID = SelectedSearchResultsItem.CabinetID;

                    var FolderParentModel = new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID
                    };
                    var NP_FlrInfPage = new IxbeLio.UI.Folder.FolderInformationPage(CabinetDataModel, FolderParentModel, IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes);

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_FlrInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_FlrInfPage);
                    }
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.DocTitle)
                {
                    IxbeLio.UI.Document.DocumentInformationPage NP_DocInfPage = new IxbeLio.UI.Document.DocumentInformationPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    }, IxbeLio.UI.Document.DocumentInformationPage.StartInfoPage.Information);

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocInfPage);
                    }
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.FTS)
                {
                    IxbeLio.UI.Document.DocumentInformationPage NP_DocInfPage = new IxbeLio.UI.Document.DocumentInformationPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    }, IxbeLio.UI.Document.DocumentInformationPage.StartInfoPage.Information);
                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocInfPage);
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                return;
            }
        }

        /// <summary>
        /// Handler for the "ShowItemInformation" message subscribed in AddHandlers.
        /// </summary>
        void SearchPageListViewCell_InfoRequested(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            this.ShowItemInformation(SelectedSearchResultsItem);
        }

        /// <summary>
        /// Action sheet for a folder row; "Close" or any answer not listed matches no case and does
        /// nothing. Edit and Route open modal pages, Folder Info follows the split-view rule, and
        /// Open Folder is always pushed. Favorite toggles on BookmarkID: 0 adds a favorite and
        /// stores its new id on the row, and any other value removes that bookmark. Either way a
        /// FavoriteViewModel copy of the model, with ID set to the new id or 0, is broadcast as
        /// "FavoriteToggled".
        /// </summary>
        private async System.Threading.Tasks.Task MainIconTappedAndIsTypeFolder(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            var ActionOptions = new string[] { "Folder Info", "Edit", "Open Folder", "Route", "Favorite" };
            string SelectedAction = await DisplayActionSheet("Folder Index", "Close", null, ActionOptions);

            switch (SelectedAction)
            {
                case "Edit":
                    // The edit page receives false in its constructor along with the row's ids,
                    // and it is shown modally.
                    var NP_EditFldPg = new IxbeLio.UI.Folder.AddEditFolderPage(false)
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                    };

                    await this.Navigation.PushModalAsync(NP_EditFldPg);
                    break;
                case "Folder Info":
                    var CabinetDataModel = new global::Cabinet.Portable.Models.CabinetModel();
                    CabinetDataModel.CabinetID = SelectedSearchResultsItem.CabinetID;

                    var FolderParentModel = new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID
                    };

                    var NP_FlrInfPage = new IxbeLio.UI.Folder.FolderInformationPage(CabinetDataModel, FolderParentModel, IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes);

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_FlrInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_FlrInfPage);
                    }
                    break;
                case "Open Folder":
                    // Open Folder pushes the folder's document list page even in split view.
                    var NP_FlrObj = new IxbeLio.UI.Document.DocumentPage(new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                    }, 0);

                    await this.Navigation.PushAsync(NP_FlrObj);
                    break;
                case "Route":
                    // The route page is created for a folder and given the row's ids and display
                    // name before it is shown modally.
                    var NP_RouteFolder = new IxbeLio.UI.Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Folder);
                    NP_RouteFolder.AddFolder(new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DefaultFolderName = SelectedSearchResultsItem.DisplayName
                    });

                    await this.Navigation.PushModalAsync(NP_RouteFolder);
                    break;
                case "Favorite":
                    // Stored in the shared field, so ViewTapOut_TapOutRequested cancels this call
                    // rather than an earlier one.
                    this.CancelSource = new System.Threading.CancellationTokenSource();
                    
                    global::Cabinet.Portable.clsFavorites FavoritesObj = new global::Cabinet.Portable.clsFavorites();

                    var favMdl = new global::Cabinet.Portable.Models.FavoriteModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = 0,
                        Name = SelectedSearchResultsItem.DisplayName,
                        Label = "Folder",
                        UserID = App.CabinetUserID,
                        DefaultFolderName = SelectedSearchResultsItem.DisplayName
                    };

                    if (SelectedSearchResultsItem.BookmarkID == 0)
                    {
                        int TheBookMarkID = await FavoritesObj.AddFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, favMdl);
                        SelectedSearchResultsItem.BookmarkID = TheBookMarkID;
                        favMdl.ID = TheBookMarkID;
                    }
                    else
                    {
                        await FavoritesObj.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedSearchResultsItem.BookmarkID);                     
                        favMdl.ID = 0;
                    }

                    // The JSON round trip copies the FavoriteModel's fields into a
                    // FavoriteViewModel by matching property names; that is the sender type the
                    // "FavoriteToggled" message is sent as.
                    Xamarin.Forms.MessagingCenter.Send(Newtonsoft.Json.JsonConvert.DeserializeObject(
                                                                                                        Newtonsoft.Json.JsonConvert.SerializeObject(favMdl),
                                                                                                        typeof(IxbeLio.ViewModels.FavoriteViewModel)
                                                                                                    ) as IxbeLio.ViewModels.FavoriteViewModel, "FavoriteToggled");
                    break;
            }
        }

        /// <summary>
        /// Action sheet for a document-title row. The overlay is shown while the current document
        /// record is fetched under a new CancelSource, so tapping the overlay can cancel the
        /// lookup; it is hidden before the sheet opens. The choices depend on checkout state.
        /// Checked out by this user adds Check-In and Undo Checkout. Checked out by someone else
        /// offers none of the three checkout actions. Any other status adds Checkout. Open In and
        /// Checkout both call SharedDocLoader.OpenInForDocument, differing only in its last flag.
        /// </summary>
        private async System.Threading.Tasks.Task MainIconTappedAndIsTypeDoc(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            ViewTapOut.IsVisible = true;
            
            this.CancelSource = new System.Threading.CancellationTokenSource();

            global::Cabinet.Portable.clsDocument DocObj = new global::Cabinet.Portable.clsDocument();
            // If this call fails or is cancelled, the exception leaves this method before the
            // overlay is hidden, and the caller's finally hides it.
            var DocInfo = await DocObj.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedSearchResultsItem.CabinetID, SelectedSearchResultsItem.DocumentID);


            string[] ActionOptions = null;

            // The status here comes from the server, not from the row's StatusID, so the options
            // reflect the document's current state.
            if (DocInfo.StatusID == (int)global::Cabinet.Portable.Models.Enumerations.Status.CheckedOut && DocInfo.StatusUserID == App.CabinetUserID)
                {
                    //If Document is checked out and is checked out by this user
                ActionOptions = new string[] { "Open In", "Check-In", "Undo Checkout", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route", "Favorite" };
            }
            else if (DocInfo.StatusID == (int)global::Cabinet.Portable.Models.Enumerations.Status.CheckedOut && DocInfo.StatusUserID != App.CabinetUserID)
            {
                //If Document is checked out but is not checked out by this user
                ActionOptions = new string[] { "Open In", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route", "Favorite" };
            }
            else
            {
                //If Document is not checked out 
                ActionOptions = new string[] { "Open In", "Checkout", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route", "Favorite" };
            }

            this.ViewTapOut.IsVisible = false;

            // "Close" or any answer not in the list falls through every case and does nothing.
            var SelectedAction = await DisplayActionSheet("Document Title", "Close", null, ActionOptions);
            switch (SelectedAction)
            {
                case "Open In":
                    SharedDocLoader.OpenInForDocument(SelectedSearchResultsItem.CabinetID, SelectedSearchResultsItem.DocumentID, false);
                    break;
                case "Checkout":
                    SharedDocLoader.OpenInForDocument(SelectedSearchResultsItem.CabinetID, SelectedSearchResultsItem.DocumentID, true);
                    break;
                case "Check-In":
                    SharedDocLoader.CheckIn();
                    break;
                case "Undo Checkout":
                    SharedDocLoader.UndoCheckout(SelectedSearchResultsItem.CabinetID, SelectedSearchResultsItem.DocumentID);
                    break;
                case "Folder Information":
                    // Opens the same folder information page as the folder sheet, for the folder
                    // that holds this document.
                    var CabinetDataModel = new global::Cabinet.Portable.Models.CabinetModel();
                    CabinetDataModel.CabinetID = SelectedSearchResultsItem.CabinetID;

                    var FolderParentModel = new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID
                    };

                    var NP_FlrInfPage = new IxbeLio.UI.Folder.FolderInformationPage(CabinetDataModel, FolderParentModel, IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes);

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_FlrInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_FlrInfPage);
                    }
                    break;
                case "Open Folder":
                    var NP_FlrObj = new IxbeLio.UI.Document.DocumentPage(new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                    }, 0);

                    await this.Navigation.PushAsync(NP_FlrObj);
                    break;
                case "Document Information":
                    IxbeLio.UI.Document.DocumentInformationPage NP_DocInfPage = new IxbeLio.UI.Document.DocumentInformationPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    }, IxbeLio.UI.Document.DocumentInformationPage.StartInfoPage.Information);

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocInfPage);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocInfPage);
                    }
                    break;
                case "Preview Document":
                    IxbeLio.UI.Document.DocPreviewPage NP_DocPrev = new IxbeLio.UI.Document.DocPreviewPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    });

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocPrev);
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocPrev);
                    }
                    break;
                case "Route":
                    // Route opens a modal workflow page with this document, including its title,
                    // already added.
                    var NP_DocRoute = new IxbeLio.UI.Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Document);
                    NP_DocRoute.AddDocument(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID,
                        Title = SelectedSearchResultsItem.DisplayName
                    });

                    await Navigation.PushModalAsync(NP_DocRoute);
                    break;
                case "Favorite":
                    this.CancelSource = new System.Threading.CancellationTokenSource();

                    global::Cabinet.Portable.clsFavorites FavoritesObj = new global::Cabinet.Portable.clsFavorites();
                    // Document favorites carry the title and extension and are labelled
                    // "Document"; the folder sheet labels its favorites "Folder" and sets
                    // DocumentID to 0.
                    var favMdl = new global::Cabinet.Portable.Models.FavoriteModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID,
                        Name = SelectedSearchResultsItem.DisplayName,
                        DocumentTitle = SelectedSearchResultsItem.DisplayName,
                        Extension = SelectedSearchResultsItem.Extension,
                        Label = "Document",
                        UserID = App.CabinetUserID
                    };

                    if (SelectedSearchResultsItem.BookmarkID == 0)
                    {
                        int TheBookMarkID = await FavoritesObj.AddFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, favMdl);
                        favMdl.ID = TheBookMarkID;
                    }
                    else
                    {
                        await FavoritesObj.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedSearchResultsItem.BookmarkID);
                        favMdl.ID = 0;
                    }

                    // Sent as a FavoriteViewModel, like the folder sheet's broadcast, with ID
                    // holding the new bookmark id or 0.
                    Xamarin.Forms.MessagingCenter.Send(Newtonsoft.Json.JsonConvert.DeserializeObject(
                                                                                                        Newtonsoft.Json.JsonConvert.SerializeObject(favMdl),
                                                                                                        typeof(IxbeLio.ViewModels.FavoriteViewModel)
                                                                                                    ) as IxbeLio.ViewModels.FavoriteViewModel, "FavoriteToggled");
                    break;
            }
        }

        /// <summary>
        /// Action sheet for a full-text row. It offers a fixed list with no Open In or checkout
        /// choices, and no document status is fetched. Navigation follows the same split-view rules
        /// as the title sheet, and Favorite adds or removes a bookmark the same way.
        /// </summary>
        private async System.Threading.Tasks.Task MainIconTappedAndIsTypeFTS(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            string[] ActionOptions = new string[] { "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route", "Favorite" };

            string SelectedAction = await DisplayActionSheet("Document Full Text", "Close", null, ActionOptions);
            switch (SelectedAction)
            {
                case "Folder Information":
                    var CabinetDataModel = new global::Cabinet.Portable.Models.CabinetModel();
                    CabinetDataModel.CabinetID = SelectedSearchResultsItem.CabinetID;

                    var FolderParentModel = new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID
                    };

                    var NP_FlrInfPage = new IxbeLio.UI.Folder.FolderInformationPage(CabinetDataModel, FolderParentModel, IxbeLio.UI.Folder.FolderInformationPage.StartInfoPage.Indexes);

                    // Every path through this case shows the page and then leaves the switch,
                    // whichever branch runs.
                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_FlrInfPage);
                        break;
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_FlrInfPage);
                    }                    
                    break;
                case "Open Folder":
                    var NP_FlrObj = new IxbeLio.UI.Document.DocumentPage(new IxbeLio.ViewModels.FolderViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                    }, 0);

                    await this.Navigation.PushAsync(NP_FlrObj);
                    break;
                case "Document Information":
                    var NP_DocInfPage = new IxbeLio.UI.Document.DocumentInformationPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    }, IxbeLio.UI.Document.DocumentInformationPage.StartInfoPage.Information);
                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocInfPage);
                        break;
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocInfPage);
                        break;
                    }
                    
                case "Preview Document":
                    var NP_DocPrev = new IxbeLio.UI.Document.DocPreviewPage(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID
                    });

                    if (!App.IsSplitView)
                    {
                        await this.Navigation.PushAsync(NP_DocPrev);
                        break;
                    }
                    else
                    {
                        this.ShowPageInDetails(NP_DocPrev);
                        break;
                    }
                case "Route":
                    var NP_DocRoute = new IxbeLio.UI.Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Document);
                    NP_DocRoute.AddDocument(new IxbeLio.ViewModels.DocumentViewModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID,
                        Title = SelectedSearchResultsItem.DisplayName
                    });
                    // Opens the route page modally with the document and its display name already
                    // added.
                    await Navigation.PushModalAsync(NP_DocRoute);

                    break;
                case "Favorite":
                    this.CancelSource = new System.Threading.CancellationTokenSource();

                    global::Cabinet.Portable.clsFavorites FavoritesObj = new global::Cabinet.Portable.clsFavorites();
                    var favMdl = new global::Cabinet.Portable.Models.FavoriteModel()
                    {
                        CabinetID = SelectedSearchResultsItem.CabinetID,
                        FolderID = SelectedSearchResultsItem.FolderID,
                        DocumentID = SelectedSearchResultsItem.DocumentID,
                        Name = SelectedSearchResultsItem.DisplayName,
                        Label = "Document",
                        UserID = App.CabinetUserID,
                        DocumentTitle = SelectedSearchResultsItem.DisplayName,
                        Extension = SelectedSearchResultsItem.Extension
                    };

                    if (SelectedSearchResultsItem.BookmarkID == 0)
                    {
                        int TheBookMarkID = await FavoritesObj.AddFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, favMdl);
                        favMdl.ID = TheBookMarkID;
                    }
                    else
                    {
                        await FavoritesObj.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedSearchResultsItem.BookmarkID);
                        favMdl.ID = 0;
                    }

                    Xamarin.Forms.MessagingCenter.Send(Newtonsoft.Json.JsonConvert.DeserializeObject(
                                                                                                        Newtonsoft.Json.JsonConvert.SerializeObject(favMdl),
                                                                                                        typeof(IxbeLio.ViewModels.FavoriteViewModel)
                                                                                                    ) as IxbeLio.ViewModels.FavoriteViewModel, "FavoriteToggled");
                    break;
            }
        }

        /// <summary>
        /// Shows the action sheet for the tapped row's icon, chosen by the row's type. The three
        /// handlers are awaited, so their failures reach the catches below, and the finally hides the
        /// overlay once they have finished.
        /// </summary>
        private async void SearchPageListViewCell_IconTapped(IxbeLio.ViewModels.SearchResultsViewModel SelectedSearchResultsItem)
        {
            try
            {
                // Highlighting runs first, so the row stays marked while its action sheet is open.
                await SetSelectedSearchItem(SelectedSearchResultsItem);

                if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.Folder)
                {
                    await MainIconTappedAndIsTypeFolder(SelectedSearchResultsItem);
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.DocTitle)
                {
                    await MainIconTappedAndIsTypeDoc(SelectedSearchResultsItem);
                }
                else if (SelectedSearchResultsItem.ItemType == IxbeLio.ViewModels.SearchResultsViewModel.SearchItemType.FTS)
                {
                    await MainIconTappedAndIsTypeFTS(SelectedSearchResultsItem);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                // The overlay is hidden before the alert is awaited, so it is gone while the error
                // message is on screen.
                ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                ViewTapOut.IsVisible = false;
            }
        }
        #endregion
    }
}
