using IxbeLio.Common;
using IxbeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.DocumentTray
{
    /// <summary>
    /// Document Tray Page, this page allows the users to
    /// view the Documents they have stored on their phone.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTrayPage : ContentPage
    {
        private bool IsPicker;
        public ILoginManager iml;
        private ObservableCollection<DocumentTrayViewModel> UnfilteredDocTrayItems;
        private CancellationTokenSource CancelSource;
        private GlobalEvents.DocTrayItemAddedEventHandler TrayItemAdded;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="IsPicker"></param>
        public DocumentTrayPage(bool IsPicker)
        {
            this.InitializeComponent();
            this.btnCancel.IsVisible = IsPicker;
            this.IsPicker = IsPicker;
            HandleMenus();
            // Rebuilds the list whenever a document is added to the tray. The work is marshalled
            // to the main thread because it touches the ListView. A picker lets go when it closes.
            TrayItemAdded = () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        //Record the selected item
                        Object SavedItem = lstDocuments.SelectedItem;
                        LoadDocs();
                        //Restore the Selected Item
                        if (SavedItem != null)
                        {
                            lstDocuments.SelectedItem = SavedItem;
                        }
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                    }
                });
            };
            GlobalEvents.DocTrayItemAddedEvent += TrayItemAdded;
            // LoadDocs has no await before it assigns ItemsSource, so the list is already replaced
            // when the spinner is turned off here.
            lstDocuments.RefreshCommand = new Command(() =>
            {
                LoadDocs();
                lstDocuments.IsRefreshing = false;
            });
            LoadDocs();
        }

        /// <summary>
        /// When the page appears, add the event handlers
        /// </summary>
        protected override void OnAppearing()
        {
            // Overlay, menu and search handlers are attached each time the page appears and
            // detached when it disappears, so a hidden page does not react to their events.
            AddRemoveEventHandlers(true);
            base.OnAppearing();
        }

        /// <summary>
        /// When the page disappears, remove the event handlers
        /// </summary>
        protected override void OnDisappearing()
        {
            AddRemoveEventHandlers(false);
            base.OnDisappearing();
        }

        /// <summary>
        /// Add or remove event handlers.
        /// </summary>
        /// <param name="AddTheEvents">Whether to add or remove the events.</param>
        private void AddRemoveEventHandlers(Boolean AddTheEvents = true)
        {
            if (AddTheEvents)
            {
                this.ViewTapOut.AddHandlers();
                this.HamburgerMenu.AddHandlers();
                this.txtSearch.AddHandlers();
            }
            else
            {
                this.ViewTapOut.RemoveHandlers();
                this.HamburgerMenu.RemoveHandlers();
                this.txtSearch.RemoveHandlers();
            }
        }

        #region Events
        /// <summary>
        /// Event that fire when Tested item is picked on listview
        /// </summary>
        public event TrayItemPickedEventHandler TrayItemPicked;
        /// <summary>
        /// Event handler to catch event in master screen
        /// </summary>
        /// <param name="TrayItm"></param>
        public delegate void TrayItemPickedEventHandler(DocumentTrayViewModel TrayItm);
        #endregion

        #region Methods and Events
        /// <summary>
        /// This method closes the modal picker
        /// </summary>
        /// <returns></returns>
        public async Task ClosePicker()
        {
            GlobalEvents.DocTrayItemAddedEvent -= TrayItemAdded;
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// The cancell button is clicked, close the modal picker
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btnCancel_Clicked(object sender, EventArgs e)
        {
            GlobalEvents.DocTrayItemAddedEvent -= TrayItemAdded;
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// This medthod sets up the menus
        /// </summary>
        private void HandleMenus()
        {
            try
            {
                // As a modal picker the page gets a 20-unit top inset and no toolbar menu.
                if (IsPicker)
                {
                    this.Padding = new Thickness(0, 20, 0, 0);
                }
                else
                {
                    ToolbarItem tlbItmMenu = new ToolbarItem() { Text = "Menu", IconImageSource = ImageSource.FromFile("menu.png") };
                    tlbItmMenu.Clicked += OpenMenuView;
                    this.ToolbarItems.Add(tlbItmMenu);
                    // Android shows the app icon in the title bar. In split view it also uses the
                    // in-page nav bar, which needs ParentPage set before it is made visible.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        Xamarin.Forms.NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));

                        if (App.IsSplitView)
                        {
                            this.MyNavBar.ParentPage = this;
                            this.MyNavBar.IsVisible = true;
                        }
                    }
                    // The one-unit splitter column is kept only for iOS split view. Elsewhere it
                    // collapses to zero, and the nav bar's right padding is dropped to match.
                    if (App.IsSplitView && Device.RuntimePlatform == Device.iOS)
                    {
                        this.grdColumnSpliter.Width = 1;
                    }
                    else
                    {
                        this.grdColumnSpliter.Width = 0;
                        this.MyNavBar.Padding = new Thickness(0);
                    }

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// This method opens the menu overlay view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                // Focus leaves the search entry before the menu is toggled, so the keyboard does
                // not cover it.
                this.txtSearch.SetFocusOnEntry(false);
                if (!this.HamburgerMenu.IsVisible)
                {
                    this.HamburgerMenu.IsVisible = true;
                }
                else
                {
                    this.HamburgerMenu.IsVisible = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// LOads the TrayItems
        /// </summary>
        private async void LoadDocs()
        {
            try
            {
                ObservableCollection<DocumentTrayViewModel> TrayItms = new ObservableCollection<DocumentTrayViewModel>();
                List<String> DocFiles = DependencyService.Get<IDirectoryIO>().GetFilesInDirectory("DocumentTray");
                foreach (String Name in DocFiles)
                {
                    // The name is trimmed before it is split, for example " report.pdf" gives
                    // title "report" and extension "pdf". FullPath keeps the untrimmed name.
                    String title = System.IO.Path.GetFileNameWithoutExtension(Name.Trim());
                    String ext = System.IO.Path.GetExtension(Name.Trim()).Replace(".", "");
                    TrayItms.Add(new DocumentTrayViewModel { Title = title, ExtensionName = ext, FullPath = Name });
                }
                // This is the full list that search filters from and that cancel restores. Delete
                // removes items from it, so it must stay the live collection.
                this.UnfilteredDocTrayItems = TrayItms;
                this.lstDocuments.ItemsSource = this.UnfilteredDocTrayItems;
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }

        /// <summary>
        /// THe option has been tapped
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void lstDocuments_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // The model comes from SelectedItem, which ListView sets on tap, rather than from
                // the event args.
                DocumentTrayViewModel ItemMdl = this.lstDocuments.SelectedItem as DocumentTrayViewModel;
                // Outside picker mode a tap previews the document. In picker mode it is handed to
                // subscribers, and closing the modal is left to them through ClosePicker.
                if (!this.IsPicker)
                {
                    this.PreviewItem(ItemMdl);
                    return;
                }
                //Fire event if the item is picked
                this.TrayItemPicked?.Invoke(ItemMdl);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Triggers the preview of the page
        /// </summary>
        /// <param name="TrayItmMdl"></param>
        private async void PreviewItem(DocumentTrayViewModel TrayItmMdl)
        {
            try
            {
                var DocPage = new IxbeLio.UI.Document.LocalPreviewer(TrayItmMdl.FullPath);
                // Without split view the preview is pushed modally. In split view it goes to the
                // detail pane through iml, and nothing is shown if iml is unset.
                if (!App.IsSplitView)
                {
                    await Navigation.PushModalAsync(DocPage);
                    return;
                }
                else
                {
                    if (this.iml != null)
                    {
                        this.iml.SetDetailsPage(DocPage, true);
                    }
                }
            }
            catch (Exception ex)
            {

                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }

        /// <summary>
        /// This method shows the actions menu for the tapped tray item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void OnDocumentImageTap (object sender, EventArgs args)
        {
            try
            {
                // The button's BindingContext is the row's view model, because the template binds
                // it to the item itself.
                var btn = (Button)sender;
                DocumentTrayViewModel DocTrayViewMdl = btn.BindingContext as DocumentTrayViewModel;
                this.DisplayActionsMenu(DocTrayViewMdl);
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }

        /// <summary>
        /// This method gets the information about the tray items.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void OnTapDocumentI(object sender, EventArgs args)
        {
            try
            {
                Button FullBtn = (Button)sender;
                DocumentTrayViewModel DocTrayViewMdl = FullBtn.BindingContext as DocumentTrayViewModel;
                // File details come from the platform IDirectoryIO implementation and are shown as
                // returned.
                String InfoR = DependencyService.Get<IDirectoryIO>().GetFileInformation(DocTrayViewMdl.FullPath);
                await DisplayAlert(App.NameOfApp,InfoR, "Ok");
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }
        /// <summary>
        /// This method handles the settings clicked evenr
        /// </summary>
        private void SettingsClicked ()
        {

        }

        #endregion

        #region Search event handlers
        /// <summary>
        /// The index text changed
        /// </summary>
        /// <param name="e"></param>
        private void txtSearch_SearchTextChanged(TextChangedEventArgs e)
        {
            this.FilterSearch();
        }

        /// <summary>
        /// Restores the unfiltered list
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            try
            {
                this.lstDocuments.ItemsSource = this.UnfilteredDocTrayItems;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The search button is pressed
        /// </summary>
        private void txtSearch_SearchPressed()
        {
            this.FilterSearch();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// This filter the row by the text typed in the optextbox
        /// </summary>
        private void FilterSearch()
        {
            // Empty or whitespace-only text shows every document again rather than filtering to
            // nothing.
            if (string.IsNullOrWhiteSpace(this.txtSearch.Text))
            {
                this.lstDocuments.ItemsSource = this.UnfilteredDocTrayItems;
            }
            else
            {
                try
                {
                    // Matching ignores case by lowering both sides, so "Rep" matches the title
                    // "report".
                    var filteredItems = this.UnfilteredDocTrayItems.Where(item => item.Title.ToLower().Contains(this.txtSearch.Text.ToLower()));
                    this.lstDocuments.ItemsSource = filteredItems;
                }
                catch (Exception ex)
                {
                    this.DisplayAlert(App.NameOfApp,ex.Message, "Ok");
                }

            }            
        }
        #endregion

        /// <summary>
        /// Dispays the action Menu
        /// </summary>
        /// <param name="DocTrayViewMdl">The view model bound to the compnenet clicked.</param>
        private async void DisplayActionsMenu (DocumentTrayViewModel DocTrayViewMdl)
        {
            try
            {
                // Choosing "Close" or dismissing the sheet matches no branch below, so nothing
                // happens.
                var action = await DisplayActionSheet("Action", "Close", null,
                    "File",
                    "Information",
                    "Delete",
                    "Open In",
                    "Preview"
                    );
                if (action == "Preview")
                {
                    this.PreviewItem(DocTrayViewMdl);
                }
                else if (action == "File")
                {
                    String OpenIn = "Open In";
                    // The label matches the system feature name on each platform: "Share" on
                    // Android and "Open In" elsewhere.
                    if (Device.RuntimePlatform == Device.Android)
                        OpenIn = "Share";
                    await DisplayAlert(App.NameOfApp,"Please use the \"" + OpenIn + "\" feature from the app used to edit this document and then select Galtarix SellaLix Mobile.", "Ok");

                }
                else if (action == "Delete")
                {
                    if (DependencyService.Get<IDirectoryIO>().DeleteFile(DocTrayViewMdl.FullPath))
                    {
                        await DisplayAlert(App.NameOfApp,"Document deleted", "Ok");
                        // This runs only after the file was actually deleted. Because the
                        // collection is observable, the row disappears when the unfiltered list is
                        // the one shown.
                        this.UnfilteredDocTrayItems.Remove(DocTrayViewMdl);

                    }
                    else
                    {
                        await DisplayAlert(App.NameOfApp,"Document NOT deleted.", "Ok");
                    }
                }
                else if (action == "Information")
                {
                    string InfoR = DependencyService.Get<IDirectoryIO>().GetFileInformation(DocTrayViewMdl.FullPath);
                    await DisplayAlert(App.NameOfApp,InfoR, "Ok");
                }
                else if (action == "Open In")
                {
                    try
                    {
                        DependencyService.Get<IDirectoryIO>().OpenDocument(DocTrayViewMdl.FullPath);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
                    }
                    finally
                    {
                        // The tap-out overlay is hidden whether or not the open succeeded.
                        this.ViewTapOut.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp,ex.Message, "Ok");
            }
        }

        private int UpdateLimit = 10;
        /// <summary>
        /// Throttles progress text. The counter starts at 10, so the first call updates the message
        /// and resets the counter to 0. After that, every tenth call updates it (calls 1, 11, 21,
        /// ...), so the overlay is not redrawn on every chunk.
        /// </summary>
        private void PBackDL(long Position, long total)
        {
            if(UpdateLimit >= 9)
            {
                this.ViewTapOut.TapOutMessage = "Getting file. " + Position.ToString() + " of " + total.ToString();
                UpdateLimit = 0;

            }
            else
            {
                UpdateLimit = UpdateLimit + 1;
            }
        }

        /// <summary>
        /// The back button has been pressed
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            // The hardware back button toggles the menu instead of navigating. Returning true
            // consumes the press, so back never pops this page.
            OpenMenuView(null, null);
            return true;
        }
    }
}
