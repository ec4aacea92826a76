/*
 * Shows the user's favorite folders and documents in a searchable list and keeps each entry's
 * status in step with events from the rest of the app. LoadFavorites fetches the list from the
 * server into UnfilteredFavorites, the master copy; search builds filtered copies for
 * lstFavorites, while removal and FavoriteToggled edit the master. Tapping an item highlights it
 * and then opens a folder, preview or information page, either pushed on the navigation stack or
 * handed to iml's details pane in split view. GlobalEvents handlers are attached in the
 * constructor and detached only in Dispose, while list, search, menu and MessagingCenter handlers
 * are attached in OnAppearing and removed in OnDisappearing. Each server call stores a new
 * CancellationTokenSource in CancelSource, which the tap-out handler cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using IxbeLio.ViewModels;
using IxbeLio.Common;
using Cabinet.Portable;
using IxbeLio.UI.Document;
using System.Threading.Tasks;

namespace IxbeLio.UI.Favorites
{
    public partial class MainFavoritesPage : ContentPage
    {
        /// <summary>
        /// Login manager passed to the constructor; it is handed to each DocumentPage this page
        /// opens, and in split view its SetDetailsPage receives pages instead of the navigation
        /// stack.
        /// </summary>
        private ILoginManager iml = null;
        /// <summary>
        /// Replaced before each server call, so it only ever holds the latest call's source;
        /// ViewTapOut_TapOutRequested cancels that one alone, and calls made with a bare new
        /// CancellationToken() cannot be cancelled through it.
        /// </summary>
        private CancellationTokenSource CancelSource;
        /// <summary>
        /// When true, LoadFavorites skips the fetch but still runs its finally block.
        /// </summary>
        private bool DoNotReloadList = false;
        /// <summary>
        /// Full list as last loaded from the server; it is null until the first load completes, so
        /// code that touches it earlier throws and lands in its catch.
        /// </summary>
        private ObservableCollection<FavoriteViewModel> UnfilteredFavorites;

        /// <summary>
        /// Runs on every appearance; it is paired with OnDisappearing so the handlers and
        /// MessagingCenter subscriptions are present only once while the page is shown.
        /// </summary>
        protected override void OnAppearing()
        {
            AddRemoveEventHandlers(true);

            // Pull Down To Refresh
            lstFavorites.RefreshCommand = new Command(() =>
            {
                // Clears the search box so the reloaded list is not hidden behind an old filter.
                txtSearch.Text = "";
                // LoadFavorites is async void, so control returns here at its first await, before
                // the data arrives.
                LoadFavorites();
                // Stops the pull spinner right away; LoadFavorites sets IsRefreshing true again
                // while loading and resets it in its finally block.
                lstFavorites.IsRefreshing = false;
            });

            base.OnAppearing();
        }

        /// <summary>
        /// Mirrors OnAppearing: dropping the refresh command and the handlers means a hidden page
        /// no longer reacts to taps, search or messages.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Pull Down To Refresh
            lstFavorites.RefreshCommand = null;

            AddRemoveEventHandlers(false);

            base.OnDisappearing();
        }

        /// <summary>
        /// Detaches the three GlobalEvents handlers that the constructor attached; until this runs,
        /// those static events keep a reference to the page and keep updating it while it is
        /// hidden. Any exception is swallowed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                GlobalEvents.DocumentCheckOutActionEvent -= GlobalEvents_DocumentCheckOutActionEvent;
                GlobalEvents.WorkflowNewItemRoutedEvent -= GlobalEvents_WorkflowNewItemRoutedEvent;
                GlobalEvents.FolderEditEvent -= GlobalEvents_FolderEditEvent;
                // Also drops the per-appearance handlers in case the page is disposed while still
                // shown.
                AddRemoveEventHandlers(false);

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// With true it attaches every control, search and MessagingCenter handler, and with false
        /// it detaches the same set, so each branch must list the same handlers. Calling it with
        /// true twice in a row would attach the control events twice. Any exception is swallowed,
        /// so a failure part way through leaves only the handlers before it changed.
        /// </summary>
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            try
            {
                // The else branch removes exactly what this branch adds; a handler added here but
                // not removed there would stay attached after the page disappears.
                if (AddTheEvents)
                {
                    // Main View
                    ViewTapOut.AddHandlers();

                    // Settings Menu
                    HamburgerMenu.AddHandlers();

                    // Search
                    txtSearch.AddHandlers();

                    // List View
                    lstFavorites.ItemTapped += lstFavorites_OnItemTapped;

                    // Header
                    MyNavBar.OpenSettingsRequested += SettingsClicked;
                    MyNavBar.OpenMenuRequested += OpenMenuView;

                    // Search Events
                    this.txtSearch.SearchPressed += this.txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed += this.txtSearch_CancelPressed;
                    this.txtSearch.SearchTextChanged += this.txtSearch_SearchTextChanged;

                    // Subscribe to Show Item Information
                    MessagingCenter.Subscribe<FavoriteViewModel>(this, "ShowItemInformation", (sender) =>
                    {
                        // The sender is already typed as FavoriteViewModel, so the cast yields the
                        // same object; the subscriptions pass null as the source filter, so a
                        // message from any sender is accepted.
                        FavoriteViewModel FavoriteViewModelData = sender as FavoriteViewModel;
                        this.ShowItemInformation(FavoriteViewModelData);
                    }, null);

                    // Subscribe to Show Item Menu
                    MessagingCenter.Subscribe<FavoriteViewModel>(this, "ShowItemMenu", (sender) =>
                    {
                        FavoriteViewModel FavoriteViewModelData = sender as FavoriteViewModel;
                        this.ShowItemMenu(FavoriteViewModelData);
                    }, null);
                }
                else
                {
                    // Main View
                    ViewTapOut.RemoveHandlers();

                    // Settings Menu
                    HamburgerMenu.RemoveHandlers();

                    // Search
                    txtSearch.RemoveHandlers();

                    // List View
                    lstFavorites.ItemTapped -= lstFavorites_OnItemTapped;

                    // Header
                    MyNavBar.OpenSettingsRequested -= SettingsClicked;
                    MyNavBar.OpenMenuRequested -= OpenMenuView;

                    // Search Events
                    this.txtSearch.SearchPressed -= this.txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed -= this.txtSearch_CancelPressed;
                    this.txtSearch.SearchTextChanged -= this.txtSearch_SearchTextChanged;

                    // Unsubscribe
                    MessagingCenter.Unsubscribe<FavoriteViewModel>(this, "ShowItemInformation");
                    MessagingCenter.Unsubscribe<FavoriteViewModel>(this, "ShowItemMenu");
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Updates the status of a matching favorite after a workflow routes a folder or document.
        /// The work is posted to the main thread because it reads ItemsSource and changes bound
        /// view-model properties.
        /// </summary>
        public void GlobalEvents_WorkflowNewItemRoutedEvent(int CabinetID, int FolderID, int DocumentID)
        {
            // Errors inside the posted lambda, including a null ItemsSource or a failed server
            // call, are swallowed so the event source never sees them.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    FavoriteViewModel.FavoriteType ItemTypeWeAreLookingFor = FavoriteViewModel.FavoriteType.Document;
                    // A DocumentID of 0 marks a folder; for example (5, 12, 0) looks for a folder
                    // favorite with cabinet 5, folder 12 and document 0.
                    if (DocumentID == 0)
                    {
                        ItemTypeWeAreLookingFor = FavoriteViewModel.FavoriteType.Folder;
                    }

                    // Searches the collection currently on screen, which may be a filtered copy,
                    // so a favorite hidden by the search filter is not updated.
                    ObservableCollection<FavoriteViewModel> MyDataContext = this.lstFavorites.ItemsSource as ObservableCollection<FavoriteViewModel>;
                    FavoriteViewModel FavItem = MyDataContext.FirstOrDefault(i => i.TypeOfFavorite == ItemTypeWeAreLookingFor && i.CabinetID == CabinetID && i.FolderID == FolderID && i.DocumentID == DocumentID);
                    if (FavItem != null)
                    {
                        if (FavItem.TypeOfFavorite == FavoriteViewModel.FavoriteType.Folder)
                        {
                            clsFolder clsFolderObj = new clsFolder();
                            // Stored in CancelSource so a tap-out also cancels this fetch; this
                            // replaces any source already there.
                            CancelSource = new CancellationTokenSource();
                            // Only StatusID is refreshed from the server; StatusUserID and
                            // StatusUserName are left as they were.
                            var thedata = await clsFolderObj.GetFolderAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, FolderID);
                            FavItem.StatusID = thedata.StatusID;
                        }
                        else if (FavItem.TypeOfFavorite == FavoriteViewModel.FavoriteType.Document)
                        {
                            clsDocument clsDocumentObj = new clsDocument();
                            CancelSource = new CancellationTokenSource();
                            global::Cabinet.Portable.Models.Document.DocumentModel docmodel = await clsDocumentObj.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, DocumentID);
                            FavItem.StatusID = docmodel.StatusID;
                        }
                    }
                }
                catch (Exception)
                {}
            });
        }

        /// <summary>
        /// Refreshes a folder favorite's display name after a folder is edited, again on the main
        /// thread and only if the folder is in the displayed collection.
        /// </summary>
        public void GlobalEvents_FolderEditEvent(int CabinetID, int FolderID)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ObservableCollection<FavoriteViewModel> MyDataContext = this.lstFavorites.ItemsSource as ObservableCollection<FavoriteViewModel>;
                    FavoriteViewModel FavItem = MyDataContext.FirstOrDefault(i => i.TypeOfFavorite == FavoriteViewModel.FavoriteType.Folder && i.CabinetID == CabinetID && i.FolderID == FolderID);
                    if (FavItem != null)
                    {
                        clsFolder FoldObj = new clsFolder();
                        // new CancellationToken() can never be cancelled, so a tap-out does not
                        // stop this fetch or the PopulateCabinetInfo call below.
                        global::Cabinet.Portable.Models.FolderModel FolderDataModel = await FoldObj.GetFolderAsync(App.ServerURL, App.Token, new CancellationToken(), CabinetID, FolderID);
                        await FolderDataModel.PopulateCabinetInfo(App.ServerURL, App.Token, new CancellationToken(), null);
                        // DefaultIndex is read only after PopulateCabinetInfo has completed on the
                        // fetched model.
                        FavItem.SetDefaultFolderName = FolderDataModel.DefaultIndex;
                    }
                }
                catch (Exception)
                {}
            });
        }

        /// <summary>
        /// Mirrors check-in, checkout and undo-checkout results into the matching favorite. Unlike
        /// the other GlobalEvents handlers, it runs on whatever thread raises the event, since
        /// nothing is posted to the main thread.
        /// </summary>
        private void GlobalEvents_DocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            try
            {
                ObservableCollection<FavoriteViewModel> MyDataContext = this.lstFavorites.ItemsSource as ObservableCollection<FavoriteViewModel>;
                // Matches on cabinet and document only, without checking the favorite type, and
                // only within the displayed collection.
                FavoriteViewModel FavItem = MyDataContext.FirstOrDefault(i => i.CabinetID == CabinetID && i.DocumentID == DocumentID);

                // Enum values other than the three handled cases leave the favorite unchanged.
                switch (CheckoutAction)
                {
                    // Check-in and checkout copy the status passed with the event; a caller that
                    // omits the optional arguments therefore sets StatusID 0, StatusUserID 0 and
                    // an empty user name.
                    case GlobalEvents.CheckoutActionEnum.Checkin:
                        if (FavItem != null)
                        {
                            FavItem.StatusID = ActionStatusID;
                            FavItem.StatusUserID = ActionStatusUserID;
                            FavItem.StatusUserName = ActionStatusUserName;
                        }
                        break;
                    case GlobalEvents.CheckoutActionEnum.Checkout:
                        if (FavItem != null)
                        {
                            FavItem.StatusID = ActionStatusID;
                            FavItem.StatusUserID = ActionStatusUserID;
                            FavItem.StatusUserName = ActionStatusUserName;
                        }
                        break;
                    // Undo clears the status to 0 with no user, whatever values came with the
                    // event.
                    case GlobalEvents.CheckoutActionEnum.UndoCheckout:
                        if (FavItem != null)
                        {
                            FavItem.StatusUserID = 0;
                            FavItem.StatusID = 0;
                            FavItem.StatusUserName = "";
                        }
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Builds the page, subscribes to the GlobalEvents feeds for the page's lifetime, adds the
        /// Menu toolbar item and starts the first load.
        /// </summary>
        public MainFavoritesPage(ILoginManager iml)
        {
            // Must come first: the named XAML controls used below are null until
            // InitializeComponent creates them.
            InitializeComponent();
            // The resource indexer throws if DefaultPageStyle is not in the application resources.
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            this.iml = iml;

            // Document Check-In/Outs
            GlobalEvents.DocumentCheckOutActionEvent += GlobalEvents_DocumentCheckOutActionEvent;

            // Routing
            GlobalEvents.WorkflowNewItemRoutedEvent += GlobalEvents_WorkflowNewItemRoutedEvent;

            // Folder Edit
            GlobalEvents.FolderEditEvent += GlobalEvents_FolderEditEvent;

            // Icon Only
            if (Device.RuntimePlatform == "Android")
            {
                // Android-only; in split view the custom MyNavBar is shown and given this page as
                // its parent.
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));

                // Split View
                if (App.IsSplitView)
                {
                    MyNavBar.ParentPage = this;
                    MyNavBar.IsVisible = true;
                    MyNavBar.Padding = new Thickness(0);
                }
            }

            // Toolbar Item For The Menu
            ToolbarItem mnuItmMenu = new ToolbarItem();
            mnuItmMenu.Text = "Menu";
            mnuItmMenu.IconImageSource = ImageSource.FromFile("menu.png");
            // Clicked uses the (object, EventArgs) signature, which OpenMenuView matches.
            mnuItmMenu.Clicked += OpenMenuView;
            this.ToolbarItems.Add(mnuItmMenu);

            // Started without waiting, so the constructor returns before the list is filled;
            // UnfilteredFavorites stays null until the fetch succeeds.
            LoadFavorites();
        }

        /// <summary>
        /// The hardware back button toggles the hamburger menu instead of navigating back;
        /// returning true tells Xamarin.Forms the press has been handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OpenMenuView(null, null);
            return true;
        }

        /// <summary>
        /// Toggles the hamburger menu. The search entry loses focus first, so the keyboard does not
        /// stay over the menu.
        /// </summary>
        private async void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                this.txtSearch.SetFocusOnEntry(false);

                if (!HamburgerMenu.IsVisible)
                {
                    HamburgerMenu.IsVisible = true;
                }
                else
                {
                    HamburgerMenu.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Applies a favorite added or removed elsewhere to the master list. ID above 0 means it is
        /// now a favorite and is inserted at the top; otherwise the entry is found by cabinet,
        /// folder and document IDs, since toggled payloads are deserialized copies and not the
        /// listed object. No duplicate check is made on insert.
        /// </summary>
        public void FavoriteToggled(FavoriteViewModel Favorite)
        {
            try
            {
                if (Favorite.ID > 0)
                {
                    // Changes only UnfilteredFavorites; while a filter is active, the displayed
                    // copy shows the change at the next filter or cancel.
                    UnfilteredFavorites.Insert(0, Favorite);
                }
                else
                {
                    FavoriteViewModel FavToRemove = UnfilteredFavorites.FirstOrDefault(i => i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID && i.DocumentID == Favorite.DocumentID);
                    if (FavToRemove != null)
                    {
                        UnfilteredFavorites.Remove(FavToRemove);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Filters on every keystroke, using the same logic as the search button.
        /// </summary>
        private void txtSearch_SearchTextChanged(TextChangedEventArgs e)
        {
            this.FilterSearch();
        }

        /// <summary>
        /// Restores the full list without clearing the search text.
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            try
            {
                this.lstFavorites.ItemsSource = UnfilteredFavorites;
            }
            catch (Exception)
            { }
        }

        private void txtSearch_SearchPressed()
        {
            this.FilterSearch();
        }

        /// <summary>
        /// Replaces ItemsSource with the items whose DisplayName contains the search text, ignoring
        /// case via ToLower on both sides, or with the master list when the text is empty or
        /// whitespace.
        /// </summary>
        private void FilterSearch()
        {
            if (String.IsNullOrWhiteSpace(this.txtSearch.Text))
            {
                this.lstFavorites.ItemsSource = UnfilteredFavorites;
                return;
            }

            try
            {
                // For example "inv" matches "Invoices" and "MY INVENTORY". An item whose
                // DisplayName is null throws here, and the catch shows the message.
                IEnumerable<FavoriteViewModel> thedata = UnfilteredFavorites.Where(item => item.DisplayName.ToLower().Contains(txtSearch.Text.ToLower()));
                // A new collection is built each time, so later edits to UnfilteredFavorites do
                // not reach this copy.
                this.lstFavorites.ItemsSource = new ObservableCollection<FavoriteViewModel>(thedata.ToList());

            }
            catch (Exception ex)
            {
                // Not awaited, so FilterSearch returns while the alert is still open.
                this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Cancels only the latest CancelSource; sources replaced earlier are unreachable from
        /// here.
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
            { }
        }

        private void SettingsClicked()
        {

        }

        /// <summary>
        /// Highlights the tapped favorite, then opens it: a folder always opens its DocumentPage on
        /// the navigation stack, while a document preview goes to the stack or the details pane
        /// depending on the layout.
        /// </summary>
        private async void lstFavorites_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null)
                {
                    return;
                }

                // A null Item, or one that is not a FavoriteViewModel, gives null here; the switch
                // then throws and the catch swallows it.
                FavoriteViewModel SelectedFavoriteItem = e.Item as FavoriteViewModel;
                // Awaited so the highlight is applied before navigation starts.
                await this.SetSelectedFavoriteItem(SelectedFavoriteItem);

                switch (SelectedFavoriteItem.TypeOfFavorite)
                {
                    case FavoriteViewModel.FavoriteType.Folder:
                        DocumentPage FolderPage = new DocumentPage(new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID }, 0, "");
                        FolderPage.iml = iml;
                        if (App.IsSplitView)
                        {
                            // In split view the details pane is cleared before the folder page is
                            // pushed.
                            iml.SetDetailsPage(null, true);
                        }

                        await Navigation.PushAsync(FolderPage);
                        break;
                    case FavoriteViewModel.FavoriteType.Document:
                        // The title passed to the preview is the favorite's display name.
                        DocPreviewPage DocPreviewPage = new DocPreviewPage(new DocumentViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DocumentID = SelectedFavoriteItem.DocumentID, Title = SelectedFavoriteItem.DisplayName });
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(DocPreviewPage);
                        }
                        else
                        {
                            iml.SetDetailsPage(DocPreviewPage, true);
                        }

                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Opens the action sheet for a MessagingCenter ShowItemMenu request after highlighting the
        /// item. The type handlers are async void and not awaited, so they finish later and report
        /// their own errors.
        /// </summary>
        private async void ShowItemMenu(FavoriteViewModel SelectedFavoriteItem)
        {
            try
            {
                await this.SetSelectedFavoriteItem(SelectedFavoriteItem);

                switch (SelectedFavoriteItem.TypeOfFavorite)
                {
                    case FavoriteViewModel.FavoriteType.Folder:
                        this.HandleOnTapDisplayImageForItemTypeFolder(SelectedFavoriteItem);
                        break;
                    case FavoriteViewModel.FavoriteType.Document:
                        this.HandleOnTapDisplayImageForItemTypeDocument(SelectedFavoriteItem);
                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows the folder action sheet and carries out the chosen action. DisplayActionSheet
        /// returns the chosen button's text, so each case label must match a button string exactly;
        /// Close or a dismissed sheet matches no case and does nothing.
        /// </summary>
        private async void HandleOnTapDisplayImageForItemTypeFolder(FavoriteViewModel SelectedFavoriteItem)
        {
            try
            {
                // "Close" is the cancel button and "Remove Favorite" the destructive one.
                string action = await DisplayActionSheet("Folder Index", "Close", "Remove Favorite", "Edit", "Folder Info", "Open Folder", "Route");
                switch (action)
                {
                    case "Edit":
                        Folder.AddEditFolderPage AddEditFolderPageObj = new Folder.AddEditFolderPage(false);
                        AddEditFolderPageObj.CabinetID = SelectedFavoriteItem.CabinetID;
                        AddEditFolderPageObj.FolderID = SelectedFavoriteItem.FolderID;
                        await Navigation.PushModalAsync(AddEditFolderPageObj);
                        break;
                    case "Folder Info":
                        // The cabinet model carries only the ID; FolderInformationPage opens on
                        // its Indexes tab.
                        global::Cabinet.Portable.Models.CabinetModel MyCabData = new global::Cabinet.Portable.Models.CabinetModel { CabinetID = SelectedFavoriteItem.CabinetID };
                        FolderViewModel FolderData = new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID };
                        Folder.FolderInformationPage FolderInfoPageObj = new Folder.FolderInformationPage(MyCabData, FolderData, UI.Folder.FolderInformationPage.StartInfoPage.Indexes);
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(FolderInfoPageObj);
                        }
                        else
                        {
                            iml.SetDetailsPage(FolderInfoPageObj, true);
                        }

                        break;
                    case "Open Folder":
                        DocumentPage DocPageObj = new DocumentPage(new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID }, 0, "");
                        DocPageObj.iml = iml;
                        await Navigation.PushAsync(DocPageObj);
                        break;
                    case "Route":
                        // Opens a modal route dialog with this folder, using the favorite's
                        // display name as the folder name.
                        Workflow.WorkflowNewRoute WorkflowNewRouteObj = new Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Folder);
                        WorkflowNewRouteObj.AddFolder(new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DefaultFolderName = SelectedFavoriteItem.DisplayName });
                        await Navigation.PushModalAsync(WorkflowNewRouteObj);
                        break;
                    case "Remove Favorite":
                        // Stored so a tap-out can cancel the removal request.
                        this.CancelSource = new CancellationTokenSource();

                        // Toggle it
                        clsFavorites cabreq = new clsFavorites();
                        // The server call comes first: if it throws, the local list is left
                        // unchanged and the catch shows the error.
                        await cabreq.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedFavoriteItem.ID);

                        // ID 0 is what FavoriteToggled reads as removed.
                        SelectedFavoriteItem.ID = 0;
                        // Serialized before the local removal; the deserialized copy sent below is
                        // a separate object with ID 0, so receivers match it by IDs and not by
                        // reference.
                        string item = JsonConvert.SerializeObject(SelectedFavoriteItem);

                        // Remove From Favorite List
                        this.UnfilteredFavorites.Remove(SelectedFavoriteItem);

                        // Send message to our list we toggled it
                        MessagingCenter.Send<FavoriteViewModel>(JsonConvert.DeserializeObject(item, typeof(FavoriteViewModel)) as FavoriteViewModel, "FavoriteToggled");
                        break;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Fetches the document's current status, offers actions that fit it, then carries out the
        /// chosen one. The tap-out stays visible during the fetch so ViewTapOut_TapOutRequested can
        /// cancel it.
        /// </summary>
        private async void HandleOnTapDisplayImageForItemTypeDocument(FavoriteViewModel SelectedFavoriteItem)
        {
            try
            {
                // Show Tap Out While We Load
                this.ViewTapOut.IsVisible = true;

                // Stored in CancelSource; this is the token the tap-out cancels.
                this.CancelSource = new CancellationTokenSource();
                clsDocument DocObj = new clsDocument();

                // Get the data
                global::Cabinet.Portable.Models.Document.DocumentModel docmodel = await DocObj.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedFavoriteItem.CabinetID, SelectedFavoriteItem.DocumentID);

                string[] MatchingActions;
                // Checked out by the current user: Check-In and Undo Checkout are offered (8
                // actions). Checked out by anyone else: no checkout actions (6). Any other status:
                // Checkout is offered (7).
                if (docmodel.StatusID == (int)global::Cabinet.Portable.Models.Enumerations.Status.CheckedOut && docmodel.StatusUserID == App.CabinetUserID)
                {
                    MatchingActions = new string[] { "Open In", "Check-In", "Undo Checkout", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route" };
                }
                else if (docmodel.StatusID == (int)global::Cabinet.Portable.Models.Enumerations.Status.CheckedOut && docmodel.StatusUserID != App.CabinetUserID)
                {
                    MatchingActions = new string[] { "Open In", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route" }; 
                }
                else
                {
                    MatchingActions = new string[] { "Open In", "Checkout", "Folder Information", "Open Folder", "Document Information", "Preview Document", "Route" };
                }

                // Hide Tap Out
                this.ViewTapOut.IsVisible = false;

                // Case labels below must match these strings exactly; Close or a dismissed sheet
                // returns a value that matches no case.
                string action = await DisplayActionSheet("Document Title", "Close", "Remove Favorite", MatchingActions);
                switch (action)
                {
                    case "Open In":
                        this.SharedDocLoader.OpenInForDocument(SelectedFavoriteItem.CabinetID, SelectedFavoriteItem.DocumentID);
                        break;
                    case "Checkout":
                        this.SharedDocLoader.OpenInForDocument(SelectedFavoriteItem.CabinetID, SelectedFavoriteItem.DocumentID, true);
                        break;
                    case "Check-In":
                        // No IDs are passed here, unlike Undo Checkout.
                        this.SharedDocLoader.CheckIn();
                        break;
                    case "Undo Checkout":
                        this.SharedDocLoader.UndoCheckout(SelectedFavoriteItem.CabinetID, SelectedFavoriteItem.DocumentID);
                        break;
                    case "Folder Information":
                        global::Cabinet.Portable.Models.CabinetModel MyCabData = new global::Cabinet.Portable.Models.CabinetModel { CabinetID = SelectedFavoriteItem.CabinetID };
                        FolderViewModel FolderData = new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID };
                        Folder.FolderInformationPage FolderInfoPageObj = new Folder.FolderInformationPage(MyCabData, FolderData, UI.Folder.FolderInformationPage.StartInfoPage.Indexes);
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(FolderInfoPageObj);
                        }
                        else
                        {
                            iml.SetDetailsPage(FolderInfoPageObj, true);
                        }

                        break;
                    case "Open Folder":
                        DocumentPage FolderPage = new DocumentPage(new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID }, 0, "");
                        FolderPage.iml = iml;
                        await Navigation.PushAsync(FolderPage);
                        break;
                    case "Document Information":
                        DocumentInformationPage DocInfoPageObj = new DocumentInformationPage(new DocumentViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DocumentID = SelectedFavoriteItem.DocumentID }, DocumentInformationPage.StartInfoPage.Information);
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(DocInfoPageObj);
                        }
                        else
                        {
                            iml.SetDetailsPage(DocInfoPageObj, true);
                        }

                        break;
                    case "Preview Document":
                        DocPreviewPage DocPreviewPage = new DocPreviewPage(new DocumentViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DocumentID = SelectedFavoriteItem.DocumentID });
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(DocPreviewPage);
                        }
                        else
                        {
                            iml.SetDetailsPage(DocPreviewPage, true);
                        }

                        break;
                    case "Route":
                        Workflow.WorkflowNewRoute WorkflowNewRouteObj = new Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Document);
                        WorkflowNewRouteObj.AddDocument(new DocumentViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DocumentID = SelectedFavoriteItem.DocumentID, Title = SelectedFavoriteItem.DisplayName });
                        await Navigation.PushModalAsync(WorkflowNewRouteObj);
                        break;
                    // Same removal as the folder sheet, but the entry is removed from the list
                    // before ID is set to 0 and the copy is made; the copy sent is the same.
                    case "Remove Favorite":
                        this.CancelSource = new CancellationTokenSource();

                        // Toggle it
                        clsFavorites cabreq = new clsFavorites();
                        // If this throws, the local list is left unchanged and the catch shows the
                        // error.
                        await cabreq.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedFavoriteItem.ID);

                        // Remove From Favorite List
                        this.UnfilteredFavorites.Remove(SelectedFavoriteItem);

                        // Send message to our list we toggled it (as the folder version does)
                        SelectedFavoriteItem.ID = 0;
                        MessagingCenter.Send<FavoriteViewModel>(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(SelectedFavoriteItem), typeof(FavoriteViewModel)) as FavoriteViewModel, "FavoriteToggled");
                        break;
                }
            }
            catch (Exception ex)
            {
                // The fetch can throw before the tap-out is hidden above, so it is hidden here as
                // well.
                this.ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Handles the ShowItemInformation message: highlights the item, then opens folder
        /// information on its Indexes tab or document information on its Information tab, pushed on
        /// the stack or shown in the details pane.
        /// </summary>
        private async void ShowItemInformation(FavoriteViewModel SelectedFavoriteItem)
        {
            try
            {
                await this.SetSelectedFavoriteItem(SelectedFavoriteItem);

                switch (SelectedFavoriteItem.TypeOfFavorite)
                {
                    case FavoriteViewModel.FavoriteType.Folder:
                        global::Cabinet.Portable.Models.CabinetModel MyCabData = new global::Cabinet.Portable.Models.CabinetModel { CabinetID = SelectedFavoriteItem.CabinetID };
                        FolderViewModel FolderData = new FolderViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID };
                        Folder.FolderInformationPage FolderInfoPageObj = new Folder.FolderInformationPage(MyCabData, FolderData, UI.Folder.FolderInformationPage.StartInfoPage.Indexes);
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(FolderInfoPageObj);
                        }
                        else
                        {
                            iml.SetDetailsPage(FolderInfoPageObj, true);
                        }

                        break;
                    case FavoriteViewModel.FavoriteType.Document:
                        DocumentInformationPage DocInfoPageObj = new DocumentInformationPage(new DocumentViewModel { CabinetID = SelectedFavoriteItem.CabinetID, FolderID = SelectedFavoriteItem.FolderID, DocumentID = SelectedFavoriteItem.DocumentID }, DocumentInformationPage.StartInfoPage.Information);
                        if (!App.IsSplitView)
                        {
                            await Navigation.PushAsync(DocInfoPageObj);
                        }
                        else
                        {
                            iml.SetDetailsPage(DocInfoPageObj, true);
                        }

                        break;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Marks one favorite as selected in the displayed collection. Each other item that is not
        /// transparent is reset, so at most the selected one keeps the highlight; items only in the
        /// master list are left untouched.
        /// </summary>
        private async Task SetSelectedFavoriteItem(FavoriteViewModel SelectedFavoriteItem)
        {
            try
            {
                // A null ItemsSource skips the loop, and the delay still runs.
                ObservableCollection<FavoriteViewModel> MyDataContext = this.lstFavorites.ItemsSource as ObservableCollection<FavoriteViewModel>;
                if (MyDataContext != null)
                {
                    foreach (FavoriteViewModel item in MyDataContext)
                    {
                        // Matches by the three IDs; the color is set on the passed object, which
                        // may be a different instance from the listed item with the same IDs.
                        if (item.CabinetID == SelectedFavoriteItem.CabinetID && item.FolderID == SelectedFavoriteItem.FolderID && item.DocumentID == SelectedFavoriteItem.DocumentID)
                        {
                            SelectedFavoriteItem.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
                        }
                        else if (item.TheCellsBackGroundColor != Color.Transparent)
                        {
                            item.TheCellsBackGroundColor = Color.Transparent;
                        }
                    }
                }

                // Yields for about 10 ms before the caller continues to navigation.
                await Task.Delay(10);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Fetches favorites from the server and makes them the master and displayed list. The page
        /// is dimmed, the tap-out shown and the refresh spinner set while the request runs, and a
        /// new CancelSource lets the tap-out cancel it.
        /// </summary>
        private async void LoadFavorites()
        {
            try
            {
                // When DoNotReloadList is true nothing is fetched, but the finally block still
                // resets opacity, tap-out and spinner.
                if (!this.DoNotReloadList)
                {
                    slMain.Opacity = 0.3;
                    ViewTapOut.TapOutMessage = "Loading.";
                    ViewTapOut.IsVisible = true;
                    txtSearch.Unfocus();
                    lstFavorites.IsRefreshing = true;

                    clsFavorites FavoriteObj = new clsFavorites();
                    this.CancelSource = new CancellationTokenSource();
                    var thedata = await FavoriteObj.GetFavoritesAsync(App.ServerURL, App.Token, CancelSource.Token);
                    // The JSON round trip turns the server's return type into an
                    // ObservableCollection<FavoriteViewModel> by matching property names, so
                    // properties named differently come out with default values.
                    string jsonAsString = JsonConvert.SerializeObject(thedata);

                    UnfilteredFavorites = (ObservableCollection<FavoriteViewModel>)JsonConvert.DeserializeObject(jsonAsString, typeof(ObservableCollection<FavoriteViewModel>));
                    // Replaces the whole list, and any search text still in the box is not
                    // reapplied.
                    this.lstFavorites.ItemsSource = UnfilteredFavorites;
                }
            }
            catch (OperationCanceledException)
            {
                // We Canceled Download, do nothing
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                // The finally block runs on success, on cancellation and on error, so the page is
                // never left dimmed, refreshing or blocked by the tap-out.
                slMain.Opacity = 1;
                ViewTapOut.IsVisible = false;
                lstFavorites.IsRefreshing = false;
            }
        }
    }
}
