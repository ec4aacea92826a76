using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.UI.CabinetUI;
using IxbeLio.UI.Folder;
using IxbeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Cabinet.Portable;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Cabinet.Portable.Models;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using Plugin.Settings;

namespace IxbeLio.UI.Cabinet
{
    public partial class CabinetPage : ContentPage
    {
        /// <summary>
        /// Set by the page's owner and used to fill the details pane in split view. Some calls
        /// check it for null, one does not.
        /// </summary>
        public ILoginManager iml;
        private CancellationTokenSource CancelSource = null;
        private PickListView RepositoryPickList = null;
        private ToolbarItem mnuItmMenu = new ToolbarItem();
        private bool IsFirstAppear = true;
        private bool IsInitialLoad = false;

        public CabinetPage()
        {
            try
            {
                InitializeComponent();
                this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
                this.lstCabinets.BackgroundColor = this.BackgroundColor;
                this.lstCabinets.RefreshCommand = new Command(() =>
                {
                    // The load is started without being awaited. The pull-to-refresh spinner is
                    // cleared at once, and LoadCabinets(true) shows its own overlay while it runs.
                    Task.FromResult(LoadCabinets(true));
                    this.lstCabinets.IsRefreshing = false;
                });
                this.Title = "Cabinets";
                if (Device.RuntimePlatform == Device.Android)
                {
                    NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));
                    if (App.IsSplitView == true)
                    {
                        //It's a tablet, so need to use a special MasterPageNavBarView
                        MyNavBar.ParentPage = this;
                        MyNavBar.IsVisible = true;
                    }
                }

                // The one-unit splitter column and the nav bar's right padding are only kept for
                // iOS split view. Everywhere else both are collapsed to zero.
                if (App.IsSplitView == true && Device.RuntimePlatform == Device.iOS)
                {
                    grdColumnSpliter.Width = 1;
                }
                else
                {
                    grdColumnSpliter.Width = 0;
                    MyNavBar.Padding = new Thickness(0);
                }
                mnuItmMenu.Text = "Menu";
                mnuItmMenu.IconImageSource = ImageSource.FromFile("menu.png");
                mnuItmMenu.Priority = 0;
                ToolbarItems.Add(mnuItmMenu);
                InitialLoadOfRepsAndCabs();

            }
            catch (Exception)
            {
            }
        }

        //Dispose is used to "double-check" that events are removed.
        //https://docs.microsoft.com/en-us/dotnet/standard/events/how-to-handle-and-raise-events#memory-considerations-when-using-events
        public void Dispose()
        {
            try
            {
                AddRemoveEventHandlers(false);
                this.lstCabinets.RefreshCommand = null;
            }
            catch (Exception)
            {
            }
        }
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            try
            {
                if (AddTheEvents == true)
                {
                    this.ViewTapOut.AddHandlers();
                    this.HamburgerMenu.AddHandlers();
                    this.mnuItmMenu.Clicked += OpenMenuView;
                    this.ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;
                    this.pkRepositories.SelectedIndexChanged += pkRepositories_SelectedIndexChanged;
                    this.MyNavBar.OpenMenuRequested += OpenMenuView;
                    this.btnPickRep.Clicked += btnPickRep_Clicked;
                    this.txtSearch.SearchPressed += txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed += txtSearch_CancelPressed;
                    this.lstCabinets.ItemTapped += lstCabinet_ItemTapped;
                    this.txtSearch.AddHandlers();

                    MessagingCenter.Subscribe<CabinetViewModel>(this, "ShowCabinetInformation",
                    sender =>
                    {
                        CabinetPageListViewCell_InfoRequested(sender);
                    });
                    MessagingCenter.Subscribe<CabinetViewModel>(this, "OpenCabinet",
                    sender =>
                    {
                        OpenCabinet(sender);
                    });

                }
                else
                {
                    this.ViewTapOut.RemoveHandlers();
                    this.HamburgerMenu.RemoveHandlers();
                    this.mnuItmMenu.Clicked -= OpenMenuView;
                    this.ViewTapOut.TapOutRequested -= ViewTapOut_TapOutRequested;
                    this.pkRepositories.SelectedIndexChanged -= pkRepositories_SelectedIndexChanged;
                    this.MyNavBar.OpenMenuRequested -= OpenMenuView;
                    this.btnPickRep.Clicked -= btnPickRep_Clicked;
                    this.txtSearch.SearchPressed -= txtSearch_SearchPressed;
                    this.txtSearch.CancelPressed -= txtSearch_CancelPressed;
                    this.lstCabinets.ItemTapped -= lstCabinet_ItemTapped;
                    MessagingCenter.Unsubscribe<CabinetViewModel>(this, "ShowCabinetInformation");
                    MessagingCenter.Unsubscribe<CabinetViewModel>(this, "OpenCabinet");
                    this.txtSearch.RemoveHandlers();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// On a phone, the details open as a pushed page. On a tablet, they replace the side pane
        /// through iml.
        /// </summary>
        private async void CabinetPageListViewCell_InfoRequested(CabinetViewModel SelectedCabinet)
        {
            try
            {
                //Select the cell.
                await SetCabinetSelection(SelectedCabinet);

                if (App.IsSplitView == false)
                {
                    await this.Navigation.PushAsync(new CabinetInformationPage(SelectedCabinet.CabinetID));

                }
                else
                {
                    CabinetInformationPage cip = new CabinetInformationPage(SelectedCabinet.CabinetID);
                    cip.CabinetID = SelectedCabinet.CabinetID;
                    if (iml != null)
                    {
                        iml.SetDetailsPage(cip, true);
                    }

                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        private async Task SetCabinetSelection(CabinetViewModel CabinetVM)
        {
            try
            {
                ObservableCollection<CabinetViewModel> CabinetItems = lstCabinets.ItemsSource as ObservableCollection<CabinetViewModel>;
                if (CabinetItems != null)
                {
                    foreach (CabinetViewModel ivm in CabinetItems)
                    {
                        if (ivm.CabinetID != CabinetVM.CabinetID)
                        {
                            // Assign only when the colour differs, to avoid change notifications
                            // for cells that are already clear.
                            if (ivm.TheCellsBackGroundColor != Color.Transparent) ivm.TheCellsBackGroundColor = Color.Transparent;
                        }
                        else
                        {
                            CabinetVM.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
                        }
                    }
                }
                await Task.Delay(10); //Give it a few ms to update the UI or else these changes won't appear to the user.
            }
            catch (Exception)
            {
            }
        }
        private async void OpenCabinet(CabinetViewModel CabinetVMdl)
        {
            try
            {
                //Select the Folder.
                await SetCabinetSelection(CabinetVMdl);

                // On tablets, blank the details pane before the folder page is pushed. Otherwise
                // it would keep showing this cabinet's information.
                if (App.IsSplitView == true && iml != null)
                {
                    iml.SetDetailsPage(new ContentPage(), true);
                }
                FolderPage fp = new FolderPage(CabinetVMdl);
                fp.iml = this.iml;
                // The folder page gets the same iml so it can drive the details pane too.
                await this.Navigation.PushAsync(fp, false);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                txtSearch.SetFocusOnEntry(false);
                this.HamburgerMenu.IsVisible = !this.HamburgerMenu.IsVisible;
            }
            catch (Exception)
            {
            }
        }
        private async void InitialLoadOfRepsAndCabs()
        {
            try
            {
                //First time load of page. Load Reps and Cabs.
                try
                {
                    // The picker handler does nothing while the initial selection is made.
                    // Otherwise setting SelectedIndex or SelectedItem below would save the repo and
                    // start a second LoadCabinets alongside the one this method awaits. OnAppearing
                    // attaches the handler meanwhile, so a flag is used, not a detach. The finally
                    // block clears it, even after an error.
                    IsInitialLoad = true; //don't let the index changed event act yet.
                    this.slMain.Opacity = 0.3;
                    this.ViewTapOut.TapOutMessage = "Loading.";
                    this.ViewTapOut.IsVisible = true;

                    // Pass false so LoadRepositories neither covers the UI a second time nor sets
                    // SelectedIndex itself. This method picks the repository.
                    List<RepositoryModel> Reps = await LoadRepositories(false); //Load the repositories

                    if (Reps.Count > 0)
                    {
                        if (Reps.Count == 1)
                        {
                            // With only one repository there is nothing to choose, so the picker
                            // row is hidden.
                            this.pkRepositories.SelectedIndex = 0;
                            this.slReps.IsVisible = false;
                        }
                        else
                        {
                            //Find the last repo used. 
                            string skDefRepKey = App.ConnectTo + "LastRepID"; //This kee stores the last used repo ID for this branch/client
                            // The key includes App.ConnectTo, so each connection target remembers
                            // its own repository. A result of 0 means nothing has been stored yet.
                            int lastUsedRepId = CrossSettings.Current.GetValueOrDefault(skDefRepKey, 0);
                            if (lastUsedRepId == 0)
                            {
                                //No repo ID was found, so just set it to the first one.
                                this.pkRepositories.SelectedIndex = 0;
                            }
                            else
                            {
                                //We found the last used repo.
                                RepositoryModel lastUsedRepository = Reps.FirstOrDefault(i => i.RepositoryID == lastUsedRepId);
                                // The stored ID may not be in the list the server returns now. In
                                // that case fall back to the first entry.
                                if (lastUsedRepository == null)
                                {
                                    //The last used repo is no longer available, so use the first one.
                                    this.pkRepositories.SelectedIndex = 0;
                                }
                                else
                                {
                                    this.pkRepositories.SelectedItem = lastUsedRepository;
                                }
                            }
                        }

                        //Load the cabinets for the selected repo.
                        await LoadCabinets(false);
                    }
                    else
                    {
                        await DisplayAlert(App.NameOfApp, "You do not have access to any Cabinets.", "Ok");
                    }
                }
                catch (Exception ex)
                {
                    await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                }
            }
            finally
            {

                IsInitialLoad = false;
                this.slMain.Opacity = 1;
                this.ViewTapOut.IsVisible = false;
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button. On this root page, back toggles the
        /// menu instead of leaving.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OpenMenuView(null, null);
            return true;
        }
        /// <summary>
        /// The overlay tap cancels whatever request is in flight. If no load has started yet, it
        /// does nothing.
        /// </summary>
        private void ViewTapOut_TapOutRequested()
        {
            if (CancelSource != null)
            {
                CancelSource.Cancel();
            }
        }
        private async void txtSearch_SearchButtonPressed(object sender, EventArgs e)
        {
            await LoadCabinets(true);
        }
        private void txtSearch_CancelPressed()
        {
            LoadCabinetForSearchAction();
        }
        private void txtSearch_SearchPressed()
        {
            LoadCabinetForSearchAction();
        }

        private async void LoadCabinetForSearchAction()
        {
            await LoadCabinets(true);
        }
        private async Task LoadCabinets(bool CoverUI)
        {
            try
            {
                if (CoverUI == true)
                {
                    this.slMain.Opacity = 0.3;
                    this.ViewTapOut.TapOutMessage = "Loading.";
                    this.ViewTapOut.IsVisible = true;
                }
                this.txtSearch.Unfocus();

                // This needs ItemsSource to be the List<RepositoryModel> that LoadRepositories
                // sets, and SelectedIndex to be 0 or more. Otherwise the index throws and the
                // general catch shows the message.
                RepositoryModel Repo = (pkRepositories.ItemsSource as List<RepositoryModel>)[pkRepositories.SelectedIndex];
                clsCabinet cmg = new clsCabinet();
                // Each load gets a fresh source, and CancelSource always holds the newest one.
                // Tapping the overlay cancels only the request started last.
                CancelSource = new CancellationTokenSource();
                var Cabs = await cmg.GetCabinetsAsync(App.ServerURL, App.Token, CancelSource.Token, Repo.RepositoryID);
                var CabList = new List<CabinetModel>(Cabs);

                //=============
                //Filter Cabinets by the Search Query.
                if (string.IsNullOrWhiteSpace(txtSearch.Text) == false)
                {
                    // Walk backwards so RemoveAt does not shift items that have not been checked
                    // yet. For example, with 5 items and index 1 removed, indexes 2 to 4 were
                    // already seen, so nothing is skipped.
                    for (int i = CabList.Count - 1; i >= 0; i--)
                    {
                        // Both sides are lowercased, so the match ignores case. "inv" matches
                        // "Invoices".
                        if (CabList[i].Name.ToLower().Contains(txtSearch.Text.ToLower()) == false)
                        {
                            CabList.RemoveAt(i);
                        }
                    }

                }
                //We have our list of models, so serialize them and then deserialize the list
                //"You can easily convert your list of Models to the ViewModel list.
                //      That is nice so you don't have to map each Property individually"
                var repModelList = JsonConvert.SerializeObject(CabList);
                // The JSON round trip copies values by matching property names. Model properties
                // with no matching view model property are dropped. View model properties with no
                // match keep their defaults.
                ObservableCollection<CabinetViewModel> vmModel =
                  (ObservableCollection<CabinetViewModel>)
                  JsonConvert.DeserializeObject(repModelList, typeof(ObservableCollection<CabinetViewModel>));

                //================
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The list is replaced as a whole rather than merged. Any selection colour set
                    // earlier is lost with the old items.
                    this.lstCabinets.ItemsSource = vmModel;
                    if (CabList.Count > 0)
                    {
                        this.lstCabinets.SelectedItem = null; //Don't highlight one automatically.
                    }
                });

            }
            catch (OperationCanceledException) //cancelsource.cancel, thrown if a user cancels it.
            {
            }

            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                // The overlay is only removed here if this call put it up. When CoverUI is false,
                // the caller owns the overlay.
                if (CoverUI == true)
                {
                    this.slMain.Opacity = 1;
                    this.ViewTapOut.IsVisible = false;
                }
            }
        }
        public CabinetViewModel GetSelectedCabinetModel
        {
            get
            {
                try
                {
                    if (this.lstCabinets.SelectedItem != null)
                    {
                        return this.lstCabinets.SelectedItem as CabinetViewModel;
                    }
                    return null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        protected override void OnDisappearing()
        {
            // Handlers are removed on every disappearance and added back in OnAppearing, so they
            // never stack up across visits.
            AddRemoveEventHandlers(false);
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            try
            {
                //https://docs.microsoft.com/en-us/dotnet/standard/events/how-to-handle-and-raise-events
                //"One problem that can occur is if the client subscribes to the event by using a dynamically created, non - static method.
                //In this case, a reference to the publisher is held by the event handler, which itself is still rooted.In other words, it holds the
                //client on which it is defined.In this case, the publisher and all its subscribers will remain in memory until the process ends."
                AddRemoveEventHandlers(true);

                //If it's a tablet, then show an empty information page only the 1st time this page appears, after that show the last one that was selected.
                if (App.IsSplitView == true)
                {
                    // On the first appearance no cabinet is selected yet, so the details pane gets
                    // an empty information page. On later returns, the page for the selected
                    // cabinet is rebuilt.
                    if (IsFirstAppear == true)
                    {
                        IsFirstAppear = false;
                        // Unlike the branch below, this one does not check iml for null. The
                        // page's owner must set iml before the first appearance in split view.
                        this.iml.SetDetailsPage(new CabinetInformationPage(), true);
                    }
                    else
                    {
                        if (lstCabinets.SelectedItem != null)
                        {
                            CabinetViewModel cvmdl = lstCabinets.SelectedItem as CabinetViewModel;
                            CabinetInformationPage cip = new CabinetInformationPage(cvmdl.CabinetID);
                            cip.CabinetID = cvmdl.CabinetID;
                            if (iml != null)
                            {
                                iml.SetDetailsPage(cip, true);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            base.OnAppearing();
            // A full collection is forced after each appearance, on top of the handler cleanup in
            // OnDisappearing.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        }
        private void btnPickRep_Clicked(object sender, EventArgs args)
        {
            try
            {
                // PickListView is a grid that is composed on the number of items
                // in the list and its created in PickListView.xaml.cs
                RepositoryPickList = new PickListView();
                RepositoryPickList.ItemSelected += RepositoryPickList_ItemSelected;
                RepositoryPickList.SetItems(pkRepositories.ItemsSource);
                //Add the picklist to the main grid so that the picklist appears as a fullscreen
                mainGrid.Children.Add(RepositoryPickList);
            }
            catch (Exception)
            {
            }
        }
        //When the user selects an item from the dynamically built-up PickListView, this function gets triggered.
        private void RepositoryPickList_ItemSelected(int IndexPicked)
        {
            // Setting SelectedIndex raises SelectedIndexChanged, which saves the choice and
            // reloads the cabinets.
            this.pkRepositories.SelectedIndex = IndexPicked; //Set the picker list to the item picked in the PickListView.
            // The picker grid was added to mainGrid in btnPickRep_Clicked, and is removed here
            // once a choice is made.
            mainGrid.Children.Remove(RepositoryPickList);
        }
        private async void pkRepositories_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (IsInitialLoad == true) return;

                int selIndex = pkRepositories.SelectedIndex;
                // SelectedIndex is -1 when nothing is selected. In that case nothing is stored,
                // but the cabinets are still reloaded.
                if (selIndex >= 0)
                {
                    //Store the last repo id used.
                    //When the user first opens this list, the last repo used should appear, this way they don't have to change it every time.
                    RepositoryModel Repo = (pkRepositories.ItemsSource as List<RepositoryModel>)[selIndex];
                    string skDefRepKey = App.ConnectTo + "LastRepID"; //This key stores the last used repo ID for this branch/client
                    // This is the same per-ConnectTo key that InitialLoadOfRepsAndCabs reads on
                    // the next start.
                    CrossSettings.Current.AddOrUpdateValue(skDefRepKey, Repo.RepositoryID);
                }

                await LoadCabinets(true);



            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }
        private async Task<List<RepositoryModel>> LoadRepositories(bool CoverUI)
        {
            try
            {
                if (CoverUI == true)
                {
                    this.slMain.Opacity = 0.3;
                    this.ViewTapOut.TapOutMessage = "Loading.";
                    this.ViewTapOut.IsVisible = true;
                }
                CancelSource = new CancellationTokenSource();
                clsCabinet cmg = new clsCabinet();
                var allReps = await cmg.GetRepositoriesAsync(App.ServerURL, App.Token, CancelSource.Token);
                List<RepositoryModel> tblReps = new List<RepositoryModel>(allReps);
                this.pkRepositories.ItemsSource = tblReps;
                // Selecting index 0 here fires SelectedIndexChanged and a cabinet load. It is only
                // done for covered (non-initial) calls.
                if (tblReps.Count > 0)
                {
                    if (CoverUI == true)
                    {
                        this.pkRepositories.SelectedIndex = 0; //Because this triggers LoadCabinets, which we don't always want to do.
                    }
                }
                return tblReps;

            }
            catch (OperationCanceledException) //cancelsource.cancel, thrown if a user cancels it.
            {
                // On cancel or error this returns an empty list, so the initial load then shows
                // the "no access to any Cabinets" alert.
                return new List<RepositoryModel>();
            }

            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                return new List<RepositoryModel>();
            }
            finally
            {
                if (CoverUI == true)
                {
                    this.slMain.Opacity = 1;
                    this.ViewTapOut.IsVisible = false;
                }
            }
        }
        private async void lstCabinet_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // ListView sets SelectedItem before ItemTapped fires, so the tapped cabinet is
                // read from it here.
                CabinetViewModel SelectedCabinet = GetSelectedCabinetModel;
                OpenCabinet(SelectedCabinet);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }


    }
}
