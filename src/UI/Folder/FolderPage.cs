/*
 * Shows the folders of one cabinet as a paged, searchable list and sends taps and context-menu
 * choices to the folder information, document, favorite, route and add/edit pages. The constructor
 * builds the toolbar, binds the list to fvms and starts a first search. DoSearch then fetches one
 * page per call, converts each FolderModel to a FolderViewModel through a JSON round trip and
 * appends it, while LoadMoreRowsRequested messages ask for the next page. Control and message
 * handlers are attached in OnAppearing and detached in OnDisappearing, whereas the static
 * GlobalEvents folder add and edit handlers stay attached from the constructor until Dispose. All
 * network calls share the one CancelSource, which each new call replaces and the tap-out overlay
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using IxbeLio.ViewModels;
using IxbeLio.Common;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using Cabinet.Portable.Enumerations;
using Plugin.Settings;
using IxbeLio.Helpers;
using Newtonsoft.Json;




namespace IxbeLio.UI.Folder
{
	public partial class FolderPage : ContentPage
	{
		/// <summary>
		/// Passed on to each DocumentPage this page opens, and used by ShowPageInDetails to place a
		/// page in the details pane; while it is null, split-view detail pages are not shown.
		/// </summary>
		public ILoginManager iml;

		/// <summary>
		/// The cabinet whose folders are listed; its ID scopes the server calls and the settings
		/// keys, and its name is the breadcrumb text.
		/// </summary>
		private CabinetModel CurrentCabinetMdl;
		/// <summary>
		/// Created by SetMenuItems in the constructor; both items must exist before OnAppearing
		/// subscribes to their Clicked events.
		/// </summary>
		private ToolbarItem mnuItmMenu;
		private ToolbarItem mnuItmSettings;
		/// <summary>
		/// Shared by all server calls on this page: each call disposes the previous source and
		/// creates a new one, so cancelling from the tap-out overlay affects only the call started
		/// last.
		/// </summary>
		private CancellationTokenSource CancelSource;
		/// <summary>
		/// True while a page load is wanted or running; DoSearch waits in a loop until it is false,
		/// so another request that sets it true keeps an earlier DoSearch, and its overlay,
		/// waiting.
		/// </summary>
		private bool isLoading = false;
		/// <summary>
		/// Makes DoSearch fetch page 1 even though no total is known yet; SetupViewForFirstSearch
		/// sets it and DoSearch clears it.
		/// </summary>
		private bool isFirstSearch;
		/// <summary>
		/// Number of the last page requested, reset to 0 so that the first DoSearch asks for page
		/// 1.
		/// </summary>
		private int LastLoadedPage;
		/// <summary>
		/// Total reported by the first row of the last page fetched; DoSearch loads another page
		/// only while it holds fewer rows than this.
		/// </summary>
		private int TotalFoldersFromSearchResults;
		/// <summary>
		/// The same instance is the list's ItemsSource, so rows that DoSearch appends appear in the
		/// list directly.
		/// </summary>
		ObservableCollection<FolderViewModel> fvms;



		/// <summary>
		/// Setup order matters here: the toolbar items must exist before OnAppearing subscribes to
		/// them, and CurrentCabinetMdl must be set before the breadcrumb text and the first search
		/// read it.
		/// </summary>
		public FolderPage(CabinetModel CabinetMdl)
		{
			InitializeComponent();
			// The global folder add and edit handlers are attached once here and removed only by
			// Dispose, unlike the other handlers, which follow OnAppearing and OnDisappearing.
			WireUpGlobalEvents(true);
			this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];
			lstFolders.BackgroundColor = this.BackgroundColor;

			#region Refresh Control

			// Pull to refresh clears the rows and reloads page 1; the spinner is stopped at once
			// here and again in DoSearch's finally block.
			lstFolders.RefreshCommand = new Command(() =>
			{
				SetupViewForFirstSearch(true);
				lstFolders.IsRefreshing = false;
			});

			#endregion

			SetDeviceAndOSSpecificStartupItems();
			SetMenuItems();
			CurrentCabinetMdl = CabinetMdl;
			SetBreadCrumbsAndFoldeSearchPlaceHolder();

			this.fvms = new ObservableCollection<FolderViewModel>();
			lstFolders.ItemsSource = this.fvms;

			// Starts the first load; the work is queued to the main thread, so it runs after the
			// constructor has returned.
			SetupViewForFirstSearch(true);

		}
		~FolderPage()
		{
		}



		/// <summary>
		/// Writes the favorite's ID into the matching loaded row as BookMarkID, which the Favorite
		/// action later reads to choose between adding and removing; an ID of 0 marks the folder as
		/// no longer a favorite. Any exception is swallowed.
		/// </summary>
		public void FavoriteToggled(FavoriteViewModel Favorite)
		{
			try
			{
				if (lstFolders.ItemsSource != null)
				{
					// A row matches only a folder favorite (DocumentID 0) whose cabinet ID and folder ID
					// agree, and rows not loaded are ignored.
					FolderViewModel theItem = (lstFolders.ItemsSource as ObservableCollection<FolderViewModel>).FirstOrDefault(i => Favorite.DocumentID == 0 && i.CabinetID == Favorite.CabinetID && i.FolderID == Favorite.FolderID);
					if (theItem != null)
					{
						theItem.BookMarkID = Favorite.ID;
					}
				}

			}
			catch (Exception)
			{


			}
		}



		#region Private Methods


		/// <summary>
		/// Attaches (true) or detaches (false) the control handlers and MessagingCenter
		/// subscriptions, so they are live only while the page is shown. Everything runs inside one
		/// try, so an exception part way through leaves the later handlers in their previous state.
		/// </summary>
		private void AddRemoveEventHandlers(bool AddTheEvents = true)
		{
			try
			{
				if (AddTheEvents)
				{
					//add
					ViewTapOut.AddHandlers();
					HamburgerMenu.AddHandlers();
					ViewTapOut.TapOutRequested += ViewTapOut_TapOutRequested;

					MyNavBar.OpenMenuRequested += OpenMenuView;
					MyNavBar.OpenSettingsRequested += SettingsClicked;

					txtSearch.AddHandlers();
					txtSearch.SearchPressed += txtSearch_SearchPressed;
					txtSearch.CancelPressed += txtSearch_CancelPressed;
					txtSearch.CustomButton1Pressed += txtSearch_CustomButton1Pressed;

					lstFolders.ItemTapped += lstFolders_OnItemTapped;
					lstFolders.ItemAppearing += lstFolders_ItemAppearing;

					mnuItmMenu.Clicked += OpenMenuView;
					mnuItmSettings.Clicked += mnuItmSetting_Clicked;

					MessagingCenter.Subscribe<FolderViewModel>(this, "ShowFolderInformation", (sender) =>
					{
						ShowFolderInformation(sender);
					});
					MessagingCenter.Subscribe<string>(this, "PullToRefreshRequested", (sender) =>
					{
						DoInitalSearch();
					});
					// Sets isLoading before loading, so a DoSearch already waiting in its loop
					// keeps waiting until this new page is in.
					MessagingCenter.Subscribe<string>(this, "LoadMoreRowsRequested", (sender) =>
					{
						this.isLoading = true;
						DoSearch();
					});
					MessagingCenter.Subscribe<FolderViewModel>(this, "ShowFolderMenu", (sender) =>
					{
						ShowFolderContextMenu(sender);
					});
					MessagingCenter.Subscribe<FolderViewModel>(this, "OpenFolder", (sender) =>
					{
						try
						{
							OpenFolder(sender);
						}
						catch (Exception)
						{


						}
					});

				}
				else
				{
					//remove
					if (this.ViewTapOut != null)
					{
						// Each control is null-checked on this path because Dispose sets these
						// controls to null.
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
						txtSearch.RemoveHandlers();
						txtSearch.SearchPressed -= txtSearch_SearchPressed;
						txtSearch.CancelPressed -= txtSearch_CancelPressed;
						this.txtSearch.CustomButton1Pressed -= txtSearch_CustomButton1Pressed;
					}
					if (this.lstFolders != null)
					{
						this.lstFolders.ItemTapped -= lstFolders_OnItemTapped;
						this.lstFolders.ItemAppearing -= lstFolders_ItemAppearing;
					}

					if (this.mnuItmMenu != null)
					{
						mnuItmMenu.Clicked -= OpenMenuView;
						mnuItmSettings.Clicked -= mnuItmSetting_Clicked;
					}

					// Each Unsubscribe matches a Subscribe in the add path by message name and
					// sender type.
					MessagingCenter.Unsubscribe<FolderViewModel>(this, "ShowFolderInformation");
					MessagingCenter.Unsubscribe<string>(this, "PullToRefreshRequested");
					MessagingCenter.Unsubscribe<string>(this, "LoadMoreRowsRequested");
					MessagingCenter.Unsubscribe<FolderViewModel>(this, "ShowFolderMenu");
					MessagingCenter.Unsubscribe<FolderViewModel>(this, "OpenFolder");

				}

			}
			catch (Exception)
			{
				//kill the error for now.   when we go from view / edit / new
				//it is causing the NPE on the methods where we set these events to non.

			}

		}
		private void HandleActionOnBreadCrumbTap(object arg2)
		{
		}
		/// <summary>
		/// Highlights the folder, then opens its information page on the Indexes tab, in the
		/// details pane in split view and pushed on the navigation stack otherwise.
		/// </summary>
		private async void ShowFolderInformation(FolderViewModel FolderViewMdl)
		{
			try
			{

				await SetSelectedFolder(FolderViewMdl);
				FolderInformationPage FolderIndexPage = new FolderInformationPage(this.CurrentCabinetMdl, FolderViewMdl, FolderInformationPage.StartInfoPage.Indexes);

				if (App.IsSplitView)
				{
					ShowPageInDetails(FolderIndexPage);
				}
				else
				{
					await this.Navigation.PushAsync(FolderIndexPage);
				}

			}
			catch (Exception Exc)
			{
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}
		}
		/// <summary>
		/// Hands the page to the login manager's details area; nothing happens when iml is null.
		/// </summary>
		private async void ShowPageInDetails(Page ThePage)
		{
			try
			{
				if (iml != null)
				{
					this.iml.SetDetailsPage(ThePage, true);
				}

			}
			catch (Exception ExcShowDetails)
			{
				await this.DisplayAlert(App.NameOfApp, ExcShowDetails.Message, "Ok");
			}
		}

		/// <summary>
		/// Highlights the folder before showing the action sheet, so the row the menu acts on is
		/// marked.
		/// </summary>
		private async void ShowFolderContextMenu(FolderViewModel FolderViewMdl)
		{
			try
			{
				await SetSelectedFolder(FolderViewMdl);
				this.DisplayActionsMenu(FolderViewMdl);
			}
			catch (Exception Exc)
			{
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}
		}

		/// <summary>
		/// Reacts to a folder added anywhere in the app: only when the cabinet ID matches is the
		/// folder fetched and inserted at the top of the list, with the same sort and reference
		/// index IDs that DoSearch gives its rows. Errors, including cancellation, are dropped
		/// without a message.
		/// </summary>
		private async void GlobalEvents_FolderAddEvent(int CabinetID, int FolderID)
		{
			try
			{
				if ((this.CurrentCabinetMdl != null) && (this.CurrentCabinetMdl.CabinetID == CabinetID))
				{
					var FolderList = this.lstFolders.ItemsSource as ObservableCollection<FolderViewModel>;

					if (this.CancelSource != null)
					{
						this.CancelSource.Dispose();
						this.CancelSource = null;
					}

					this.CancelSource = new CancellationTokenSource();

					FolderModel theModel = await new global::Cabinet.Portable.clsFolder().GetFolderAsync(
																	  App.ServerURL,
																	  App.Token,
																	  this.CancelSource.Token,
																	  CabinetID,
																	  FolderID);

					theModel.CabinetInfo = CurrentCabinetMdl;
					theModel.DisplayIndexA = this.GetSortIndexID();
					theModel.DisplayIndexB = this.GetReferenceIndexID();

					// This path converts through ConvertModelToViewModel rather than the JSON
					// round trip that DoSearch uses.
					FolderList.Insert(0, FolderViewModel.ConvertModelToViewModel(theModel));
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Refreshes only the Indexes of a matching loaded row; if the edited folder is not loaded,
		/// nothing is fetched.
		/// </summary>
		private async void GlobalEvents_FolderEditEvent(int CabinetID, int FolderID)
		{
			try
			{
				if ((this.CurrentCabinetMdl != null) && (this.CurrentCabinetMdl.CabinetID == CabinetID))
				{
					var FolderList = this.lstFolders.ItemsSource as ObservableCollection<FolderViewModel>;
					var FolderItem = FolderList.FirstOrDefault(i => i.CabinetID == CabinetID && i.FolderID == FolderID);

					if (FolderItem != null)
					{
						if (this.CancelSource != null)
						{
							this.CancelSource.Dispose();
							this.CancelSource = null;
						}

						this.CancelSource = new CancellationTokenSource();
						FolderModel theModel = await new global::Cabinet.Portable.clsFolder().GetFolderAsync(
																		  App.ServerURL,
																		  App.Token,
																		  this.CancelSource.Token,
																		  CabinetID,
																		  FolderID);

						FolderItem.Indexes = theModel.Indexes;

					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// An attached static event holds a reference to this page through its delegate, so Dispose
		/// calls this method with false.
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
		/// Removes focus from the search entry, then flips the hamburger menu's visibility.
		/// </summary>
		private void OpenMenuView(object sender, EventArgs e)
		{
			try
			{
				this.txtSearch.SetFocusOnEntry(false);

				if (this.HamburgerMenu.IsVisible == false)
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

				//kill the execption for now.  it should be the person opened and closed the
				//menu and the property we are adding/removing from the events has moved on/
			}

		}

		private void mnuItmSetting_Clicked(object sender, EventArgs e)
		{
			this.SettingsClicked();
		}


		#endregion

		#region UI Setup



		/// <summary>
		/// Builds the two toolbar items, Menu with priority 1 and Settings with priority 0; only
		/// iOS and Android give Settings an icon.
		/// </summary>
		private void SetMenuItems()
		{

			mnuItmMenu = new ToolbarItem();
			mnuItmMenu.Text = "Menu";
			mnuItmMenu.IconImageSource = ImageSource.FromFile("menu.png");
			mnuItmMenu.Priority = 1;
			mnuItmMenu.Order = ToolbarItemOrder.Primary;

			mnuItmSettings = new ToolbarItem();
			mnuItmSettings.Text = "Settings";

			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
				case Device.Android:
					mnuItmSettings.IconImageSource = ImageSource.FromFile("settings.png");
					break;
				default:
					mnuItmSettings.IconImageSource = null;
					break;
			}

			mnuItmSettings.Priority = 0;
			mnuItmSettings.Order = ToolbarItemOrder.Primary;

			this.ToolbarItems.Add(mnuItmMenu);
			this.ToolbarItems.Add(mnuItmSettings);

		}
		/// <summary>
		/// On Android in split view the custom nav bar is shown. The one-unit column splitter
		/// appears only in split view on iOS; otherwise the splitter is hidden and the nav bar
		/// padding is removed.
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
				this.MyNavBar.Padding = new Thickness(0);
			}
		}

		#endregion

		#region UI Events

		/// <summary>
		/// Both cancel and search on the entry reset the list and reload page 1 with the entry's
		/// current text.
		/// </summary>
		private void txtSearch_CancelPressed()
		{
			DoInitalSearch();

		}
		private void txtSearch_SearchPressed()
		{
			DoInitalSearch();

		}
		/// <summary>
		/// Subscribes to the settings page's close message before pushing that page, so the list is
		/// reloaded once it closes.
		/// </summary>
		private async void SettingsClicked()
		{
			this.HandleMessageRegistrationForSettingsPage(true, "FolderSettingsPageClosed", this);
			await this.Navigation.PushModalAsync(new FolderSettingsPage(this.CurrentCabinetMdl));
		}

		/// <summary>
		/// One-shot subscription: when a FolderSettingsPage sends MessageToCatch, the handler calls
		/// this method with false. That reloads page 1, refreshes the breadcrumb and placeholder
		/// from the settings that the Get methods read, and unsubscribes, so the next opening
		/// subscribes anew.
		/// </summary>
		public void HandleMessageRegistrationForSettingsPage(bool IsSubscribe, string MessageToCatch, Page thePage)
		{
			if (IsSubscribe)
			{
				MessagingCenter.Subscribe<FolderSettingsPage>(thePage, MessageToCatch, (sender) =>
				{
					HandleMessageRegistrationForSettingsPage(false, MessageToCatch, thePage);
				});

			}
			else
			{
				SetupViewForFirstSearch(true);
				SetBreadCrumbsAndFoldeSearchPlaceHolder();
				MessagingCenter.Unsubscribe<FolderSettingsPage>(thePage, MessageToCatch);

			}
		}

		private void DoInitalSearch()
		{
			SetupViewForFirstSearch(true);

		}

		/// <summary>
		/// Cancels only the call that last replaced CancelSource; errors from cancelling are
		/// ignored.
		/// </summary>
		private void ViewTapOut_TapOutRequested()
		{
			try
			{
				if (this.CancelSource != null) { this.CancelSource.Cancel(); }

			}
			catch (Exception)
			{

			}
		}

		#endregion

		/// <summary>
		/// Detaches the control handlers and message subscriptions while the page is hidden; the
		/// global folder events stay attached.
		/// </summary>
		protected override void OnDisappearing()
		{

			this.AddRemoveEventHandlers(false);
			base.OnDisappearing();
		}
		/// <summary>
		/// Re-attaches the handlers, shows the nav bar on every platform, and clears isLoading,
		/// which lets a DoSearch waiting in its loop finish. In split view the selected folder's
		/// information page is put back in the details pane.
		/// </summary>
		protected override void OnAppearing()
		{
			AddRemoveEventHandlers(true);

			switch (Device.RuntimePlatform)
			{

				case Device.Android:
					NavigationPage.SetHasNavigationBar(this, true);
					break;

				case Device.iOS:
					NavigationPage.SetHasNavigationBar(this, true);
					break;

				default:
					NavigationPage.SetHasNavigationBar(this, true);
					break;

			}

			this.isLoading = false;
            if (App.IsSplitView)
            {
                if (this.lstFolders.SelectedItem != null)
                {
					IxbeLio.ViewModels.FolderViewModel theFolder = this.lstFolders.SelectedItem as IxbeLio.ViewModels.FolderViewModel;
					var IndexInfoPage = new FolderInformationPage(
						this.CurrentCabinetMdl,
						theFolder,
						FolderInformationPage.StartInfoPage.Indexes);

					this.ShowPageInDetails(IndexInfoPage);
				}
			}

			base.OnAppearing();

			// Forces a full, blocking garbage collection each time the page appears.
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
		}

		/// <summary>
		/// Tears the page down. Rows lose their commands and cabinet reference, and the handlers
		/// and global events are detached before the controls they use are nulled; the page content
		/// is cleared last. All steps share one try, so an exception silently stops the rest of the
		/// teardown.
		/// </summary>
		public void Dispose()
		{
			try
			{

				if (this.fvms != null)
				{
					foreach (FolderViewModel t in this.fvms)
					{
						t.RemoveCommands();
						t.CabinetInfo = null;
					}

					//clear the list out.
					while (this.fvms.Count > 0)
					{
						// Rows are removed one at a time, so the collection raises a remove
						// notification for each.
						this.fvms.RemoveAt(0);
					}

					this.fvms = null;
				}
				this.CurrentCabinetMdl = null;

				if (CancelSource != null)
				{
					CancelSource.Dispose();
					CancelSource = null;
				}
				mnuItmMenu = null;
				mnuItmSettings = null;

				// Must run before the controls below are set to null, since it unsubscribes from
				// them.
				this.AddRemoveEventHandlers(false);

				this.HamburgerMenu.RemoveHandlers();
				this.HamburgerMenu.Content = null;
				this.HamburgerMenu = null;

				this.WireUpGlobalEvents(false);

				this.txtSearch.Content = null;
				this.txtSearch = null;

				this.MyNavBar.Content = null;
				this.MyNavBar = null;

				this.lstFolders.RefreshCommand = null;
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

		#region Properties

		/// <summary>
		/// Returns 0 when the list has no source or its source is not a FolderViewModel collection.
		/// </summary>
		public int FolderCount
		{
			get
			{
				if (lstFolders.ItemsSource == null) { return 0; }
				var theList = lstFolders.ItemsSource as ObservableCollection<FolderViewModel>;
				if (theList == null) { return 0; }
				return theList.Count;
			}
		}

		#endregion

		#region Search Setup

		/// <summary>
		/// Reads the sort index chosen for this cabinet under a key built from the connection and
		/// the cabinet ID; with cabinet 7 the key ends in 7SortIndexID. It falls back to the
		/// cabinet's DefaultIndex when the value is unset or the read throws.
		/// </summary>
		private int GetSortIndexID()
		{
			try
			{
				string SettingsKey = $"{App.ConnectTo}{CurrentCabinetMdl.CabinetID}SortIndexID";
				return CrossSettings.Current.GetValueOrDefault(SettingsKey, CurrentCabinetMdl.DefaultIndex);
			}
			catch (Exception)
			{
				return CurrentCabinetMdl.DefaultIndex;
			}
		}
		/// <summary>
		/// Same pattern as GetSortIndexID, with a key ending in ReferenceIndexID and the cabinet's
		/// ReferenceIndex as the fallback.
		/// </summary>
		private int GetReferenceIndexID()
		{
			try
			{

				string SettingsKey = $"{App.ConnectTo}{CurrentCabinetMdl.CabinetID}ReferenceIndexID";
				return CrossSettings.Current.GetValueOrDefault(SettingsKey, CurrentCabinetMdl.ReferenceIndex);
			}
			catch (Exception)
			{
				return CurrentCabinetMdl.ReferenceIndex;
			}
		}
		/// <summary>
		/// Page size for each server request; 50 is used only if reading the setting throws.
		/// </summary>
		private int GetPageSize()
		{
			try
			{
				return IxbeLio.Helpers.Settings.PageSizeForFolderList;
			}
			catch (Exception)
			{
				return 50;
			}
		}
		/// <summary>
		/// Prefix placed before the search text. The contains prefix is the fallback if reading the
		/// setting throws, and SetBreadCrumbsAndFoldeSearchPlaceHolder maps the prefix to a label.
		/// </summary>
		private string GetSearchType()
		{
			try
			{
				return IxbeLio.Helpers.Settings.SearchTypeForFolderList;
			}
			catch (Exception)
			{
				return "cmd:like:contains:";
			}
		}

		#endregion


		/// <summary>
		/// Loads the next page using the current paging state rather than resetting it.
		/// </summary>
		private void btnSearch_Clicked(object sender, EventArgs e)
		{
			DoSearch();

		}
		public void ListviewItm_Edit(object sender, EventArgs e)
		{
			//kill this do to it will overply the context memu coming up when a cell is tapped.
		}
		/// <summary>
		/// Opens the add page only if the server returns at least one folder class with Write
		/// rights in this cabinet; an empty array shows a message instead. The overlay is visible
		/// during the check, so tapping it cancels the request, and the finally block hides it on
		/// every path.
		/// </summary>
		private async void txtSearch_CustomButton1Pressed()
		{
			try
			{
				this.ViewTapOut.IsVisible = true;
				global::Cabinet.Portable.clsFolder Fld = new global::Cabinet.Portable.clsFolder();

				if (this.CancelSource != null)
				{
					this.CancelSource.Dispose();
					this.CancelSource = null;
				}

				//check if they have rights to add a folder
				this.CancelSource = new CancellationTokenSource();
				var TaskGetClsFolder = Fld.GetFolderClassesAsync(App.ServerURL, App.Token, CancelSource.Token, this.CurrentCabinetMdl.CabinetID, enumRights.Write);

				var theRights = await TaskGetClsFolder;
				if (theRights.Length == 0)
				{
					await this.DisplayAlert(App.NameOfApp, "Your Galtarix SellaLix user account does not have create rights for this cabinet.", "Ok");
				}
				else
				{

					AddEditFolderPage MyAddPage = new AddEditFolderPage(true);
					MyAddPage.CabinetID = this.CurrentCabinetMdl.CabinetID;
					MyAddPage.FolderID = 0;
					await this.Navigation.PushModalAsync(MyAddPage);

				}
			}
			catch (Exception ExcAdd)
			{
				this.ViewTapOut.IsVisible = false;
				await this.DisplayAlert(App.NameOfApp, ExcAdd.Message, "Ok");

			}
			finally
			{
				this.ViewTapOut.IsVisible = false;
			}
		}
		/// <summary>
		/// Shows the folder action sheet and acts on the chosen text. Open and Edit push pages,
		/// Favorite toggles the bookmark on the server, Route starts a new route holding this
		/// folder, and the four information choices open FolderInformationPage on the matching tab.
		/// </summary>
		private async void DisplayActionsMenu(FolderViewModel FolderViewMdl)
		{
			try
			{
				string action = await this.DisplayActionSheet("Action", "Close", null, "Indexes", "Information", "Notes", "Trace", "Open", "Route", "Favorite", "Edit");

				if (action == "Open")
				{
					IxbeLio.UI.Document.DocumentPage MyDocumentPage = new IxbeLio.UI.Document.DocumentPage(FolderViewMdl, 0, "");
					MyDocumentPage.iml = this.iml;
					await this.Navigation.PushAsync(MyDocumentPage);
				}
				else if (action == "Edit")
				{
					global::Cabinet.Portable.clsFolder Fld = new global::Cabinet.Portable.clsFolder();

					if (this.CancelSource != null)
					{
						this.CancelSource.Dispose();
						this.CancelSource = null;
					}
					//check if they have rights to update
					this.CancelSource = new CancellationTokenSource();
					// Edit rights are checked at cabinet level with Update rights, not against the
					// single folder.
					var TaskGetClsFolder = Fld.GetFolderClassesAsync(App.ServerURL, App.Token, CancelSource.Token, this.CurrentCabinetMdl.CabinetID, enumRights.Update);
					var theRights = await TaskGetClsFolder;
					if (theRights.Length == 0)
					{
						await this.DisplayAlert(App.NameOfApp, "Your Galtarix SellaLix user account does not have edit rights for this folder.", "Ok");
					}
					else
					{
						AddEditFolderPage MyEditPage = new AddEditFolderPage(false);
						MyEditPage.CabinetID = FolderViewMdl.CabinetID;
						MyEditPage.FolderID = FolderViewMdl.FolderID;

						await this.Navigation.PushModalAsync(MyEditPage);
					}
				}
				else if (action == "Close")
				{

				}
				else if (action == "Favorite")
				{
					if (this.CancelSource != null)
					{
						this.CancelSource.Dispose();
						this.CancelSource = null;
					}

					this.CancelSource = new CancellationTokenSource();

					FavoriteModel favMdl = new FavoriteModel();
					favMdl.CabinetID = FolderViewMdl.CabinetID;
					favMdl.FolderID = FolderViewMdl.FolderID;
					favMdl.DocumentID = 0;
					favMdl.Name = FolderViewMdl.DefaultIndex;
					favMdl.DefaultFolderName = FolderViewMdl.DefaultIndex;
					favMdl.Label = "Folder";
					favMdl.UserID = App.CabinetUserID;


					global::Cabinet.Portable.clsFavorites Fav = new global::Cabinet.Portable.clsFavorites();
					// A BookMarkID of 0 means the folder is not yet a favorite, so the ID returned
					// by the server becomes the favorite's ID; otherwise the bookmark is removed
					// and the ID is set to 0, so the message sent below carries the new state.
					if (FolderViewMdl.BookMarkID == 0)
					{
						int result = await Fav.AddFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, favMdl);
						favMdl.ID = result;
					}
					else
					{
						await Fav.RemoveFavoriteAsync(App.ServerURL, App.Token, this.CancelSource.Token, FolderViewMdl.BookMarkID);
						favMdl.ID = 0;
					}
					Fav = null;

					// The JSON round trip copies the FavoriteModel's properties into a
					// FavoriteViewModel by name before the FavoriteToggled message is sent.
					FavoriteViewModel fvm = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(favMdl), typeof(FavoriteViewModel)) as FavoriteViewModel;
					MessagingCenter.Send(fvm, "FavoriteToggled");

				}
				else if (action == "Route")
				{
					IxbeLio.UI.Workflow.WorkflowNewRoute CreateRoute = new IxbeLio.UI.Workflow.WorkflowNewRoute(IxbeLio.UI.Workflow.WorkflowNewRoute.RouteItemTypeEnum.Folder);
					CreateRoute.AddFolder(FolderViewMdl);
					await this.Navigation.PushModalAsync(CreateRoute);
				}
				else
				{

					// Any other text, including null, falls to the default case and opens the
					// Indexes tab.
					FolderInformationPage.StartInfoPage theStartPage;
					switch (action)
					{

						case "Indexes":
							theStartPage = FolderInformationPage.StartInfoPage.Indexes;
							break;

						case "Information":
							theStartPage = FolderInformationPage.StartInfoPage.Information;
							break;

						case "Notes":
							theStartPage = FolderInformationPage.StartInfoPage.Notes;
							break;

						case "Trace":
							theStartPage = FolderInformationPage.StartInfoPage.Trace;
							break;

						default:
							theStartPage = FolderInformationPage.StartInfoPage.Indexes;
							break;
					}

					FolderInformationPage IndexInfoPage = new FolderInformationPage(
						this.CurrentCabinetMdl,
						FolderViewMdl,
						theStartPage);

					if (App.IsSplitView)
					{
						ShowPageInDetails(IndexInfoPage);
					}
					else
					{
						await this.Navigation.PushAsync(IndexInfoPage);

					}

				}


			}
			catch (Exception Exc)
			{
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}
		}


		/// <summary>
		/// Marks the chosen row by FolderID only: other rows go back to transparent and the passed
		/// model gets the highlight color. Exceptions are swallowed, including the one a null
		/// argument raises when the list has rows.
		/// </summary>
		private async Task SetSelectedFolder(FolderViewModel SelectedFolder)
		{
			try
			{
				var theList = lstFolders.ItemsSource as ObservableCollection<FolderViewModel>;

				if (theList != null)
				{
					foreach (FolderViewModel fvm in theList)
					{
						if (fvm.FolderID != SelectedFolder.FolderID)
						{
							if (fvm.TheCellsBackGroundColor != Color.Transparent)
							{
								fvm.TheCellsBackGroundColor = Color.Transparent;
							}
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
		/// Only the exact value Ascending sorts ascending; any other setting sorts descending, and
		/// a read error falls back to ascending.
		/// </summary>
		private global::Cabinet.Portable.Enumerations.FolderSortOn GetSortOnColumn()
		{

			try
			{
				return IxbeLio.Helpers.Settings.SortDirectionForFolderList == "Ascending" ? global::Cabinet.Portable.Enumerations.FolderSortOn.DefaultIndexAscending : global::Cabinet.Portable.Enumerations.FolderSortOn.DefaultIndexDescending;
			}
			catch (Exception)
			{
				return global::Cabinet.Portable.Enumerations.FolderSortOn.DefaultIndexAscending;
			}
		}

		#region Infinite List setup



		/// <summary>
		/// Resets paging to page 0 with the first-search flag set and a total of 0, detaches
		/// commands from the old rows and clears them, and loads page 1 when DoSearch is true. It
		/// runs through the main-thread queue, so the reset happens after the caller returns.
		/// Setting isLoading true also keeps any earlier DoSearch waiting in its loop.
		/// </summary>
		public void SetupViewForFirstSearch(bool DoSearch = false)
		{
			try
			{
				Device.BeginInvokeOnMainThread(() =>
					{
						this.isLoading = true;
						this.LastLoadedPage = 0;
						this.isFirstSearch = true;
						this.TotalFoldersFromSearchResults = 0;


						if (this.fvms == null)
						{
							this.fvms = new ObservableCollection<FolderViewModel>();
						}
						else
						{

							foreach (FolderViewModel fvm in this.fvms)
							{
								fvm.RemoveCommands();
								fvm.CabinetInfo = null;
							}
							this.fvms.Clear();


						}

						if (DoSearch)
						{
							this.DoSearch();
						}
					});
			}
			catch (Exception)
			{
			}
		}

		private void lstFolders_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			//not being used because of view issues.
		}



		/// <summary>
		/// Loads the next page when fewer rows are held than the last total, or on the first
		/// search. With a page size of 50 and a total of 120: page 1 gives 50 rows, the next two
		/// calls bring the count to 100 and then 120, and a fourth call finds 120 not below 120 and
		/// only clears isLoading.
		/// </summary>
		public async void DoSearch()
		{
			try
			{
				this.slMain.Opacity = 0.3;
				this.ViewTapOut.TapOutMessage = "Loading.";
				this.ViewTapOut.IsVisible = true;
				// Waits 250 ms after showing the Loading overlay before reading the search text.
				await Task.Delay(250);

				txtSearch.Unfocus();

				// The search text is the search-type prefix plus the entry text, or the prefix
				// alone when the entry is blank; with the contains prefix and the entry abc, the
				// server gets cmd:like:contains:abc.
				string SearchAppend = " ";

				if (string.IsNullOrWhiteSpace(this.txtSearch.Text))
				{
					SearchAppend = "";
				}
				else
				{
					SearchAppend = this.txtSearch.Text;
				}

				SearchAppend = $"{this.GetSearchType()}{SearchAppend}";

				if ((this.fvms.Count < this.TotalFoldersFromSearchResults) || (this.isFirstSearch))
				{
					this.isFirstSearch = false;
					this.LastLoadedPage++;

					// The sort and reference IDs are read once, so every row of this page gets the
					// same values.
					int CachedSortIndexID = this.GetSortIndexID();
					int CachedReferenceIndexID = this.GetReferenceIndexID();

					if (this.CancelSource != null)
					{
						this.CancelSource.Dispose();
						this.CancelSource = null;
					}

					this.CancelSource = new CancellationTokenSource();

					clsFolder TheFolders = new clsFolder();
					Task<List<FolderModel>> TaskSearchFolders = TheFolders.GetFoldersAsync(
																		 App.ServerURL,
																		 App.Token,
																		 this.CancelSource.Token,
																		 this.CurrentCabinetMdl.CabinetID,
																		 SearchAppend,
																		 this.LastLoadedPage,
																		 this.GetPageSize(),
																		 CachedSortIndexID,
																		 GetSortOnColumn());

					List<FolderModel> theModelFolders = await TaskSearchFolders;
					foreach (FolderModel fmdl in theModelFolders)
					{
						fmdl.CabinetInfo = this.CurrentCabinetMdl;
						fmdl.DisplayIndexA = CachedSortIndexID;
						fmdl.DisplayIndexB = CachedReferenceIndexID;
					}

					foreach (FolderModel fmdl in theModelFolders)
					{
						this.fvms.Add(JsonConvert.DeserializeObject(JsonConvert.SerializeObject(fmdl), typeof(FolderViewModel)) as FolderViewModel);
					}

					if (theModelFolders.Count > 0)
					{
						// The total comes from the first row of the page; an empty page sets it to
						// 0, so no further pages load until a reset.
						this.TotalFoldersFromSearchResults = theModelFolders[0].TotalFolderCount;
					}
					else
					{
						this.TotalFoldersFromSearchResults = 0;



					}

					this.isLoading = false;

					// After clearing isLoading, the call waits at least 500 ms and keeps waiting
					// while another request has set isLoading true again; only then does finally
					// hide the overlay and restore the opacity.
					do { await Task.Delay(500); } while (this.isLoading == true);

				}
				else
				{
					// Nothing more to load: a waiting earlier search may now end.
					this.isLoading = false;
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception Exc)
			{
				// Errors other than cancellation are shown in an alert; a cancelled load ends
				// without a message.
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}
			finally
			{
				// Runs on every path, so the spinner, the dimming and the overlay are undone even
				// after an error.
				this.lstFolders.IsRefreshing = false;
				this.slMain.Opacity = 1;
				this.ViewTapOut.IsVisible = false;
			}
		}

		#endregion

		/// <summary>
		/// Highlights the folder and pushes its DocumentPage without animation, passing iml on; a
		/// null folder returns before the push.
		/// </summary>
		private async void OpenFolder(FolderViewModel FolderToOpen)
		{
			try
			{
				await SetSelectedFolder(FolderToOpen);

				if (FolderToOpen == null) { return; }

				IxbeLio.UI.Document.DocumentPage MyDocumentPage = new IxbeLio.UI.Document.DocumentPage(FolderToOpen, 0, "");

                MyDocumentPage.iml = this.iml;
                await this.Navigation.PushAsync(MyDocumentPage, false);

			}
			catch (Exception Exc)
			{
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}

		}

		/// <summary>
		/// OpenFolder is async void, so its errors are handled in its own catch, not in this one.
		/// </summary>
		private async void lstFolders_OnItemTapped(object sender, ItemTappedEventArgs e)
		{
			try
			{
				if (e == null) return;

				FolderViewModel FolderToOpen = (e.Item as FolderViewModel);

				OpenFolder(FolderToOpen);

			}
			catch (Exception Exc)
			{
				await this.DisplayAlert(App.NameOfApp, Exc.Message, "Ok");
			}

		}



		/// <summary>
		/// Sets the breadcrumb to the cabinet name and builds the search placeholder from the
		/// search type. The contains and starts-with prefixes become Contains and Starts With,
		/// giving for example Folder Index Contains; any other type is shown as it is. On error the
		/// breadcrumb is hidden and the placeholder has no suffix.
		/// </summary>
		private void SetBreadCrumbsAndFoldeSearchPlaceHolder()
		{
			try
			{
				this.lblBreadCrumbs.Text = CurrentCabinetMdl.Name;
			this.lblBreadCrumbs.IsVisible = Settings.FolderBreadCrumbsIsVisible;

				var theSearchText = GetSearchType();

				if (theSearchText == "cmd:like:contains:")
				{
					theSearchText = "Contains";
				}
				else if (theSearchText == "cmd:like:startswith:")
				{
					theSearchText = "Starts With";
				}


				txtSearch.Placeholder = $"Folder Index {theSearchText}";
			}
            catch (Exception)
            {
				this.lblBreadCrumbs.IsVisible = false;
				txtSearch.Placeholder = $"Folder Index";

			}

		}





	}
}
