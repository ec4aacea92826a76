/*
 * Shows the user's checked-out documents in a list, lets the user filter it by title, and offers
 * per-item actions such as preview, info pages, open in another app, favourite and undo checkout.
 * LoadCheckoutItems fetches the items from the server, converts them to view models and stores
 * them in UnfilteredCheckoutItems, which stays the list's source until a search binds a filtered
 * view. Taps, nav-bar and search events, and the "ShowItemInformation" and "ShowItemMenu"
 * messages, are attached in OnAppearing and detached in OnDisappearing. The GlobalEvents checkout
 * subscription is made once in the constructor, so the list follows check-ins, checkouts and undos
 * raised anywhere in the app. Each target page is either pushed on the navigation stack or, when
 * App.IsSplitView is true, handed to the login manager as the detail page.
 */
using Cabinet.Portable;
using Cabinet.Portable.Models;
using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.UI.Document;
using IxbeLio.UI.Folder;
using IxbeLio.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxbeLio.UI.Checkout
{
    public partial class CheckoutPage : ContentPage
    {
        /// <summary>
        /// Login manager passed to the constructor; used here only to set the detail page when
        /// App.IsSplitView is true.
        /// </summary>
        private ILoginManager iml;
        /// <summary>
        /// Cancellation source shared by the server calls; most methods below create a new source
        /// just before their call and pass its token.
        /// </summary>
        private CancellationTokenSource CancelSource;
        /// <summary>
        /// Full result of the last load. Searching filters from it, cancelling a search rebinds it,
        /// and global checkout events remove items from it directly.
        /// </summary>
        private ObservableCollection<CheckoutOutViewModel> UnfilteredCheckoutItems;
        /// <summary>
        /// Counter stepped by PBackDL during downloads. It starts at 10, so the first progress call
        /// takes the reset branch and sets it to 0.
        /// </summary>
        private int UpdateLimit = 10;

        public CheckoutPage(ILoginManager iml)
        {
            InitializeComponent();

            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            this.iml = iml;

            // Subscribed here rather than in OnAppearing, and OnDisappearing does not remove it,
            // so checkout events still reach the page while it is hidden.
            GlobalEvents.DocumentCheckOutActionEvent += GlobalEvents_DocumentCheckOutActionEvent;

            HandleMenus();
            // Not awaited, so the constructor returns while the fetch runs and the list fills when
            // the fetch completes.
            LoadCheckoutItems();

            // The reload is started without awaiting. IsRefreshing is cleared as soon as
            // LoadCheckoutItems yields at its first await, and its finally block clears it again
            // when the load ends.
            lstCheckoutItems.RefreshCommand = new Command(() =>
            {
                LoadCheckoutItems();

                lstCheckoutItems.IsRefreshing = false;
            });
        }


        #region "Common"
        /// <summary>
        /// Handlers attach on every appearance and detach on every disappearance, so a page shown
        /// twice does not hold duplicate subscriptions.
        /// </summary>
        protected override void OnAppearing()
        {
            this.AddRemoveEventHandlers();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            AddRemoveEventHandlers(false);
            base.OnDisappearing();
        }

        /// <summary>
        /// Detaches the same handlers as OnDisappearing, and any exception is swallowed, so a
        /// caller never sees a failure from it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.AddRemoveEventHandlers(false);
            }
            catch (Exception)
            {
            }
        }
        #endregion


        /// <summary>
        /// True subscribes and false unsubscribes the same set of handlers. Both branches must list
        /// the same handlers, or a subscription would outlive the page's visible period. Exceptions
        /// are swallowed.
        /// </summary>
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            try
            {
                if (AddTheEvents)
                {
                    this.ViewTapOut.AddHandlers();
                    this.HamburgerMenu.AddHandlers();
                    this.txtSearch.AddHandlers();

                    this.MyNavBar.OpenMenuRequested += OpenMenuView;
                    this.lstCheckoutItems.ItemTapped += this.lstCheckoutItems_OnItemTapped;
                    this.txtSearch.SearchPressed += txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed += txtSearch_CancelPressed;
                    this.txtSearch.SearchTextChanged += txtSearch_SearchTextChanged;
                    // MessagingCenter keys subscriptions by subscriber, sender type and message
                    // name, so the Unsubscribe calls in the else branch, with the same page, type
                    // and names, remove exactly these two.
                    MessagingCenter.Subscribe<CheckoutOutViewModel>(this, "ShowItemInformation", (CheckoutOutViewModel sender) =>
                    {
                        ShowItemInformation(sender);
                    });

                    MessagingCenter.Subscribe<CheckoutOutViewModel>(this, "ShowItemMenu", (CheckoutOutViewModel sender) =>
                    {
                        ShowItemMenu(sender);
                    });
                }
                else
                {
                    this.ViewTapOut.RemoveHandlers();
                    this.HamburgerMenu.RemoveHandlers();
                    this.txtSearch.RemoveHandlers();

                    this.MyNavBar.OpenMenuRequested -= OpenMenuView;
                    this.lstCheckoutItems.ItemTapped -= this.lstCheckoutItems_OnItemTapped;
                    this.txtSearch.SearchPressed -= txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed -= txtSearch_CancelPressed;
                    this.txtSearch.SearchTextChanged -= txtSearch_SearchTextChanged;

                    MessagingCenter.Unsubscribe<CheckoutOutViewModel>(this, "ShowItemInformation");
                    MessagingCenter.Unsubscribe<CheckoutOutViewModel>(this, "ShowItemMenu");
                }
            }
            catch (Exception)
            {
            }
        }


        #region "Methods"
        /// <summary>
        /// Highlights the given row. It walks the currently bound collection and compares
        /// CabinetID, FolderID and DocumentID. When an item matches, the highlight colour is set on
        /// the passed view model, and non-matching rows get a transparent background. If
        /// ItemsSource is not an ObservableCollection, as with FilterSearch's query, no colours
        /// change. The short delay yields before the caller continues.
        /// </summary>
        private async Task SetCheckoutItemSelection(CheckoutOutViewModel CheckoutVM)
        {
            try
            {
                if (lstCheckoutItems.ItemsSource is ObservableCollection<CheckoutOutViewModel> CheckOutItems)
                {
                    foreach (CheckoutOutViewModel item in CheckOutItems)
                    {
                        if (item.CabinetID == CheckoutVM.CabinetID && item.FolderID == CheckoutVM.FolderID && item.DocumentID == CheckoutVM.DocumentID)
                        {
                            CheckoutVM.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
                        }
                        else
                        {
                            // Writing only when the colour differs limits the writes to rows that
                            // currently carry a highlight.
                            if (item.TheCellsBackGroundColor != Color.Transparent)
                            {
                                item.TheCellsBackGroundColor = Color.Transparent;
                            }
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
        /// Reacts to checkout actions from GlobalEvents. Checkin and UndoCheckout remove the
        /// matching item from UnfilteredCheckoutItems. That is the bound collection when no filter
        /// is active, so the row disappears at once. Checkout reloads the whole list from the
        /// server. Other actions are ignored, and exceptions are swallowed.
        /// </summary>
        private async void GlobalEvents_DocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            try
            {
                // The lookup runs on the unfiltered list, so an active filter does not stop it.
                ObservableCollection<CheckoutOutViewModel> MyCheckoutItems = this.UnfilteredCheckoutItems;

                // Null when the document is not in the loaded list. In that case the remove
                // branches do nothing and the Checkout branch still reloads.
                CheckoutOutViewModel CheckoutItem = MyCheckoutItems.FirstOrDefault(i => i.CabinetID == CabinetID && i.FolderID == FolderID && i.DocumentID == DocumentID);

                switch (CheckoutAction)
                {
                    case GlobalEvents.CheckoutActionEnum.Checkin:
                        if (CheckoutItem != null)
                        {
                            MyCheckoutItems.Remove(CheckoutItem);
                        }

                        break;
                    case GlobalEvents.CheckoutActionEnum.Checkout:
                        // Awaited so that the reselection below runs against the freshly loaded
                        // collection rather than the old one.
                        await LoadCheckoutItems();

                        // Reselects only documents that were listed before the event. For example,
                        // checking out an already listed document reloads and selects it, while a
                        // document that was not listed appears after the reload but is not
                        // selected.
                        if (CheckoutItem != null)
                        {
                            // The reload replaced every item, so the one to select is looked up again.
                            CheckoutItem = this.UnfilteredCheckoutItems.FirstOrDefault(i => i.CabinetID == CabinetID && i.FolderID == FolderID && i.DocumentID == DocumentID);
                            // Clearing first makes the next assignment a real change, so the
                            // selection is raised even if the ListView held an equal item.
                            lstCheckoutItems.SelectedItem = null;
                            lstCheckoutItems.SelectedItem = CheckoutItem;
                        }


                        break;
                    case GlobalEvents.CheckoutActionEnum.UndoCheckout:
                        if (CheckoutItem != null)
                        {
                            MyCheckoutItems.Remove(CheckoutItem);
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Toggles the hamburger menu's visibility after taking focus off the search entry. It is
        /// also called with null arguments from the back button, and from the toolbar item added in
        /// HandleMenus.
        /// </summary>
        private void OpenMenuView(object sender, EventArgs e)
        {
            this.txtSearch.SetFocusOnEntry(false);

            if (!this.HamburgerMenu.IsVisible)
            {
                HamburgerMenu.IsVisible = true;
            }
            else
            {
                HamburgerMenu.IsVisible = false;
            }
        }


        /// <summary>
        /// Adds the Menu toolbar item. On Android it sets the title icon and, in split view, shows
        /// the custom nav bar bound to this page. The splitter column is 1 unit wide only on iOS in
        /// split view and 0 otherwise.
        /// </summary>
        private void HandleMenus()
        {
            ToolbarItem item = new ToolbarItem()
            {
                Text = "Menu",
                IconImageSource = ImageSource.FromFile("menu.png")
            };

            item.Clicked += OpenMenuView;

            ToolbarItems.Add(item);

            if (Device.RuntimePlatform == "Android")
            {
                this.SetValue(NavigationPage.TitleIconImageSourceProperty, ImageSource.FromFile("appicon.png"));

                if (App.IsSplitView)
                {
                    this.MyNavBar.ParentPage = this;
                    this.MyNavBar.IsVisible = true;
                }
            }

            if (App.IsSplitView && Device.RuntimePlatform == "iOS")
            {
                this.grdColumnSpliter.Width = 1;
            }
            else
            {
                this.grdColumnSpliter.Width = 0;
            }
        }


        /// <summary>
        /// Awaits the highlight before starting the preview, so the tapped row is marked before
        /// navigation begins.
        /// </summary>
        private async void lstCheckoutItems_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                if (e == null) return;

                CheckoutOutViewModel SelectedCKVMItem = e.Item as CheckoutOutViewModel;

                await SetCheckoutItemSelection(SelectedCKVMItem);

                DoPreview(SelectedCKVMItem);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Builds a DocumentViewModel from the item's IDs and title and opens a preview page for
        /// it. This is async void, so callers cannot observe failures, and errors are shown here as
        /// an alert.
        /// </summary>
        private async void DoPreview(CheckoutOutViewModel CheckoutModel)
        {
            try
            {
                var DocVM = new DocumentViewModel
                {
                    CabinetID = CheckoutModel.CabinetID,
                    FolderID = CheckoutModel.FolderID,
                    DocumentID = CheckoutModel.DocumentID,
                    Title = CheckoutModel.Title,
                };

                var PreviewPage = new DocPreviewPage(DocVM);

                if (!App.IsSplitView)
                {
                    await Navigation.PushAsync(PreviewPage);
                }
                else
                {
                    this.iml.SetDetailsPage(PreviewPage, true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Folder information needs the cabinet model, so the cabinet is fetched from the server
        /// first. The page opens on the Indexes tab unless another tab is passed.
        /// </summary>
        private async void DoShowFolderInfo(CheckoutOutViewModel CheckoutModel, FolderInformationPage.StartInfoPage PageToSelect = FolderInformationPage.StartInfoPage.Indexes)
        {
            try
            {
                CancelSource = new CancellationTokenSource();

                global::Cabinet.Portable.clsCabinet CabinetDL = new global::Cabinet.Portable.clsCabinet();
                CabinetModel CM = await CabinetDL.GetCabinetAsync(App.ServerURL, App.Token, CancelSource.Token, CheckoutModel.CabinetID);

                var FVM = new FolderViewModel
                {
                    CabinetID = CheckoutModel.CabinetID,
                    FolderID = CheckoutModel.FolderID
                };

                var FolderInfoPage = new FolderInformationPage(CM, FVM, PageToSelect);

                if (!App.IsSplitView)
                {
                    await Navigation.PushAsync(FolderInfoPage);
                }
                else
                {
                    this.iml.SetDetailsPage(FolderInfoPage, true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Same navigation as DoPreview, but it opens the document information page, by default on
        /// the Information tab, and makes no server call.
        /// </summary>
        private async void DoShowDocumentInfo(CheckoutOutViewModel CheckoutModel, DocumentInformationPage.StartInfoPage PageToSelect = DocumentInformationPage.StartInfoPage.Information)
        {
            try
            {
                var DocVM = new DocumentViewModel
                {
                    CabinetID = CheckoutModel.CabinetID,
                    FolderID = CheckoutModel.FolderID,
                    DocumentID = CheckoutModel.DocumentID,
                    Title = CheckoutModel.Title,
                };

                var DocumentInfoPage = new DocumentInformationPage(DocVM, PageToSelect);

                if (!App.IsSplitView)
                {
                    await Navigation.PushAsync(DocumentInfoPage);
                }
                else
                {
                    this.iml.SetDetailsPage(DocumentInfoPage, true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Copies the favourite's ID into the BookmarkID of the matching item in the bound list.
        /// ToggleFavorite sends ID 0 when it removes a favourite, so such a message sets BookmarkID
        /// back to 0, the value ToggleFavorite reads as "not a favourite". Items not in the bound
        /// list are left alone.
        /// </summary>
        public void FavoriteToggled(FavoriteViewModel Favorite)
        {
            try
            {
                if (lstCheckoutItems.ItemsSource != null)
                {
                    CheckoutOutViewModel LoadedItem = (lstCheckoutItems.ItemsSource as ObservableCollection<CheckoutOutViewModel>).FirstOrDefault(i => i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID && i.DocumentID == Favorite.DocumentID);

                    if (LoadedItem != null)
                    {
                        LoadedItem.BookmarkID = Favorite.ID;
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// The document metadata is fetched first because the download call takes that model. The
        /// stream is then downloaded, with PBackDL as the progress callback, and handed to the
        /// platform IDirectoryIO service together with a file name built from the metadata.
        /// </summary>
        private async void OpenFile(CheckoutOutViewModel CheckoutModel)
        {
            try
            {
                CancelSource = new CancellationTokenSource();

                global::Cabinet.Portable.clsDocument PCLDL = new global::Cabinet.Portable.clsDocument();

                global::Cabinet.Portable.Models.Document.DocumentModel dInfo = await PCLDL.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CheckoutModel.CabinetID, CheckoutModel.DocumentID);

                Stream sTrmFile;
                sTrmFile = await PCLDL.DownloadDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, dInfo, new global::Cabinet.Portable.clsDocument.ProgressCallback(PBackDL));
                // Example: title "Plan", CabinetID 3, DocumentID 42 and ExtensionName ".pdf" give
                // "PlanCID3DID42.pdf". Dots are stripped from the extension so the separator dot
                // is not doubled.
                string file = String.Format("{0}CID{1}DID{2}.{3}", dInfo.Title, dInfo.CabinetID, dInfo.DocumentID, dInfo.ExtensionName.Replace(".", "").Trim());

                // This line creates the file locally
                DependencyService.Get<IDirectoryIO>().SaveAndOpenDocument(file, sTrmFile);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Returning true consumes the back press, so it toggles the menu instead of leaving the
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OpenMenuView(null, null);
            return true;
        }

        /// <summary>
        /// A call reporting 100 of 100 returns without touching the counter. Otherwise UpdateLimit
        /// climbs by one per call from 0 to 9, and the next call resets it to 0. From the starting
        /// value of 10, calls 1, 11, 21 and so on take the reset branch.
        /// </summary>
        private void PBackDL(Int64 Position, Int64 total)
        {
            if (Position == 100 && total == 100) return;

            if (UpdateLimit >= 9)
            {
                UpdateLimit = 0;
                return;
            }

            UpdateLimit += 1;
        }


        /// <summary>
        /// A BookmarkID of 0 means the item is not a favourite: it is added, and the
        /// server-returned ID is stored on the model. Any other value removes that bookmark and
        /// sets the ID to 0. The result is broadcast as a "FavoriteToggled" message.
        /// </summary>
        private async void ToggleFavorite(CheckoutOutViewModel CheckoutModel)
        {
            try
            {
                CancelSource = new CancellationTokenSource();

                global::Cabinet.Portable.clsFavorites CFavorites = new global::Cabinet.Portable.clsFavorites();

                FavoriteModel favMdl = new FavoriteModel
                {
                    CabinetID = CheckoutModel.CabinetID,
                    FolderID = CheckoutModel.FolderID,
                    DocumentID = CheckoutModel.DocumentID,
                    Name = CheckoutModel.Title,
                    Label = "Document",
                    UserID = App.CabinetUserID,
                    DocumentTitle = CheckoutModel.Title,
                    Extension = CheckoutModel.ExtensionName,
                };

                if (CheckoutModel.BookmarkID == 0)
                {
                    int returnValue = 0;

                    returnValue = await CFavorites.AddFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, favMdl);

                    favMdl.ID = returnValue;
                }
                else
                {
                    await CFavorites.RemoveFavoriteAsync(App.ServerURL, App.Token, CancelSource.Token, CheckoutModel.BookmarkID);

                    favMdl.ID = 0;
                }

                // The JSON round trip copies properties with matching names from FavoriteModel
                // onto a new FavoriteViewModel.
                FavoriteViewModel SendFavorite = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(favMdl), typeof(FavoriteViewModel)) as FavoriteViewModel;

                MessagingCenter.Send(SendFavorite, "FavoriteToggled");
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Asks for confirmation, and only an exact "Yes" proceeds. The ViewTapOut overlay covers
        /// the server call. It is hidden after the call, in the catch and again in finally, so
        /// every path leaves it hidden.
        /// </summary>
        private async void UndoCheckout(CheckoutOutViewModel CheckoutModel)
        {
            try
            {
                try
                {
                    var IsUndoCheckout = await DisplayActionSheet("Are you sure you want to undo the checkout?", null, null, "Yes", "No");

                    if (IsUndoCheckout == "Yes")
                    {
                        ViewTapOut.IsVisible = true;

                        clsCheckout CKOUT = new clsCheckout();

                        bool rtnResult = await CKOUT.UndoCheckoutDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CheckoutModel.CabinetID, CheckoutModel.DocumentID, "Undo Check Out using Galtarix SellaLix Mobile by " + App.CabinetUserName);

                        ViewTapOut.IsVisible = false;

                        if (rtnResult)
                        {
                            // Raising the global event removes the item through
                            // GlobalEvents_DocumentCheckOutActionEvent before the confirmation
                            // alert appears.
                            GlobalEvents.FireDocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum.UndoCheckout, CheckoutModel.CabinetID, CheckoutModel.FolderID, CheckoutModel.DocumentID);
                            await DisplayAlert(App.NameOfApp, "Document checkout was undone.", "Ok");
                        }
                        else
                        {
                            await DisplayAlert(App.NameOfApp, "Checkin FAILED!", "Ok");
                        }
                    }
                }
                catch (Exception ex)
                {
                    ViewTapOut.IsVisible = false;

                    await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                }
            }
            finally
            {
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Highlights the row, then shows the action sheet. Each choice starts an async void helper
        /// without awaiting it, so this method returns while the helper runs, and each helper shows
        /// its own errors.
        /// </summary>
        private async void ShowItemMenu(CheckoutOutViewModel SelectedCKVMItem)
        {
            try
            {
                await SetCheckoutItemSelection(SelectedCKVMItem);

                var SelectedAction = await this.DisplayActionSheet("Checkout", "Close", null, "Check-In", "Undo Checkout", "Open In", "Preview", "Folder Info", "Document Info", "Favorite");
                switch (SelectedAction)
                {
                    case "Check-In":
                        // Check-In makes no server call; it only tells the user which feature to
                        // use. That feature is called "Share" on Android and "Open In" elsewhere.
                        var TheOperationAllows = "Open In";

                        if (Xamarin.Forms.Device.RuntimePlatform == "Android")
                        {
                            TheOperationAllows = "Share";
                        }

                        await DisplayAlert(App.NameOfApp, "Please use the \"" + TheOperationAllows + "\" feature from the app used to edit this document and then select " + App.NameOfApp + ".", "Ok");
                        break;
                    case "Undo Checkout":
                        UndoCheckout(SelectedCKVMItem);
                        break;
                    case "Open In":
                        OpenFile(SelectedCKVMItem);
                        break;
                    case "Preview":
                        DoPreview(SelectedCKVMItem);
                        break;
                    case "Folder Info":
                        DoShowFolderInfo(SelectedCKVMItem);
                        break;
                    case "Document Info":
                        DoShowDocumentInfo(SelectedCKVMItem);
                        break;
                    case "Favorite":
                        ToggleFavorite(SelectedCKVMItem);
                        break;
                    // "Close" and a dismissed sheet, which returns null, both fall through to
                    // default and do nothing.
                    case "Close":
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Reached through the "ShowItemInformation" message. It works like DoShowDocumentInfo on
        /// the Information tab, except that the view model carries no Title and the row is
        /// highlighted first.
        /// </summary>
        private async void ShowItemInformation(CheckoutOutViewModel SelectedChkVMItem)
        {
            try
            {
                await SetCheckoutItemSelection(SelectedChkVMItem);

                var DocVM = new DocumentViewModel
                {
                    DocumentID = SelectedChkVMItem.DocumentID,
                    CabinetID = SelectedChkVMItem.CabinetID,
                    FolderID = SelectedChkVMItem.FolderID,
                };

                var DocumentInfoPage = new Document.DocumentInformationPage(DocVM, DocumentInformationPage.StartInfoPage.Information);

                if (!App.IsSplitView)
                {
                    await Navigation.PushAsync(DocumentInfoPage);
                }
                else
                {
                    this.iml.SetDetailsPage(DocumentInfoPage, true);
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        #endregion


        #region "Search Bar Related Area"
        /// <summary>
        /// Both pressing search and every text change refilter, so the list follows the typing.
        /// </summary>
        private void txtSearch_SearchPressed()
        {
            FilterSearch();
        }

        /// <summary>
        /// Rebinds the full list; any exception is swallowed.
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            try
            {
                this.lstCheckoutItems.ItemsSource = this.UnfilteredCheckoutItems;
            }
            catch (Exception)
            {
            }
        }

        private void txtSearch_SearchTextChanged(TextChangedEventArgs e)
        {
            FilterSearch();
        }

        /// <summary>
        /// Whitespace or empty text binds the full list. Otherwise it binds a case-insensitive
        /// substring match on Title over UnfilteredCheckoutItems; for example, "rep" matches "Q3
        /// Report". The bound value is a deferred LINQ query, evaluated when the ListView
        /// enumerates it, not an ObservableCollection.
        /// </summary>
        private async void FilterSearch()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtSearch.Text))
                {
                    this.lstCheckoutItems.ItemsSource = this.UnfilteredCheckoutItems;
                    return;
                }

                this.lstCheckoutItems.ItemsSource = UnfilteredCheckoutItems.Where(item => item.Title.ToLower().Contains(txtSearch.Text.ToLower()));
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        #endregion


        /// <summary>
        /// Shows the overlay and refresh indicator, then fetches the items with a new CancelSource.
        /// Binding the new collection drops any active search filter. Cancellation is ignored
        /// silently, other errors raise an alert, and finally clears both indicators on every path.
        /// </summary>
        public async Task LoadCheckoutItems()
        {
            try
            {
                this.ViewTapOut.IsVisible = true;
                this.lstCheckoutItems.IsRefreshing = true;

                this.CancelSource = new CancellationTokenSource();

                global::Cabinet.Portable.clsCheckout CKOUT = new global::Cabinet.Portable.clsCheckout();

                var RtnItems = await CKOUT.GetCheckoutItemsAsync(App.ServerURL, App.Token, this.CancelSource.Token);

                // The JSON round trip maps the server items onto CheckoutOutViewModel by property
                // name.
                ObservableCollection<CheckoutOutViewModel> LoadedCheckoutItems = (ObservableCollection<CheckoutOutViewModel>)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(RtnItems), typeof(ObservableCollection<CheckoutOutViewModel>));

                foreach (var item in LoadedCheckoutItems)
                {
                    item.RightSwipeLabel = "Info";
                    item.LeftSwipeLabel = "Preview";
                }

                // The new collection replaces the previous instance. Items from the earlier load
                // are no longer in the bound list, which is why
                // GlobalEvents_DocumentCheckOutActionEvent looks its item up again after
                // reloading.
                ObservableCollection<CheckoutOutViewModel> MyCheckoutItems = new ObservableCollection<CheckoutOutViewModel>(LoadedCheckoutItems);

                this.UnfilteredCheckoutItems = MyCheckoutItems;

                this.lstCheckoutItems.ItemsSource = this.UnfilteredCheckoutItems;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                this.ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.lstCheckoutItems.IsRefreshing = false;
                this.ViewTapOut.IsVisible = false;
            }
        }
    }
}
