/*
 * Owns the top-level page of the app: it starts on a login page, then swaps MainPage among cached
 * section screens. On phones each section is a navigation page, and on any other idiom it is a
 * master-detail template. The Show* methods build each section once and reuse it until Logout
 * clears the cached references, while LoginOk picks the first section from a stored setting.
 * Whenever MainPage is replaced by an interim screen (re-sign-in after an invalid token, or a file
 * opened from another app), the previous page is saved so SetPageBackToLastPage or ReLoginOk can
 * bring it back. OnStart wires MessagingCenter messages to these methods. Logout and favorite
 * toggles are fanned out by walking the navigation stacks of every cached section and calling each
 * known page type.
 */
using IxbeLio.Common;
using IxbeLio.Helpers;
using IxbeLio.SharedUI;
using IxbeLio.TabletUI;
using IxbeLio.UI.Document;
using IxbeLio.UI.Cabinet;
using IxbeLio.UI.Checkout;
using IxbeLio.UI.Favorites;
using IxbeLio.UI.Search;
using IxbeLio.UI.Workflow;
using IxbeLio.UI.DocumentTray;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.IO;
using IxbeLio.ViewModels;
using IxbeLio.UI.Folder;
using IxbeLio.Services;

namespace IxbeLio
{
	public partial class App : Application, ILoginManager, IPartCreationPolicy
	{
		/// <summary>
		/// Both start at 0 and are not assigned anywhere in this class.
		/// </summary>
		public static double ScreenWidth = 0;
		public static double ScreenHeight = 0;
		public const int SecondsToDismissToasts = 3;
        /// <summary>
        /// The defaults of 5 MB and enabled hold only until OnStart copies the stored settings over
        /// them.
        /// </summary>
        public static int MaxMBLimitForDownloads = 5;
        public static bool MessageForDownloadOverageIsEnabled = true;
		public static int DeviceStartupScreenWidth = 0;
		/// <summary>
		/// Set once in the constructor. The Show* methods treat Phone as one layout and every other
		/// idiom as split view.
		/// </summary>
		public static TargetIdiom DetectedIdiom;
        public static string NameOfApp = "Galtarix SellaLix Mobile";

        /// <summary>
        /// Backing field for YogaClient. Because it is public it can be set directly as well as
        /// through the property. The constructor resets it to null, which makes
        /// CanCreateNewPostLoginPart false until a client is assigned.
        /// </summary>
        public static ITormeVikClient m_YogaClient = null;

        /// <summary>
        /// Pre-login parts carry no requirement, so this is fixed at true.
        /// </summary>
        public static bool CanCreateNewPreLoginPart
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Post-login parts are allowed only while a client is held in m_YogaClient.
        /// </summary>
        public static bool CanCreateNewPostLoginPart
        {
            get
            {
                return m_YogaClient != null;
            }
        }

        /// <summary>
        /// Plain pass-through to m_YogaClient, with no validation or change notification.
        /// </summary>
        public static ITormeVikClient YogaClient
        {
            get
            {
                return m_YogaClient;
            }

            set
            {
                m_YogaClient = value;
            }
        }

        // Phone Views
        CustomNavigationPage RefNavCabinetPage = null;
		/// <summary>
		/// Each phone section is wrapped in one navigation page, created on first show and reused
		/// until Logout nulls these fields. Because of that, a section's back stack survives
		/// switching to another section and back.
		/// </summary>
		CustomNavigationPage RefNavSearchPage = null;
		CustomNavigationPage RefNavWorkflowPage = null;
		CustomNavigationPage RefNavFavoritesPage = null;
        CustomNavigationPage RefNavDocumentTrayPage = null;
        CustomNavigationPage RefNavCheckoutPage = null;

        /// <summary>
        /// Points at whichever tablet section was shown last. Each tablet branch of the Show*
        /// methods sets it, and Logout clears it.
        /// </summary>
        MyMasterDetailPageTemplate RefNavTabletCurrentMasterPage = null;
        /// <summary>
        /// Tablet counterparts, one master-detail template per section. They are also created
        /// lazily and kept until Logout.
        /// </summary>
        MyMasterDetailPageTemplate RefNavTabletCabinetMasterPage = null;
		MyMasterDetailPageTemplate RefNavTabletSearchMasterPage = null;
		MyMasterDetailPageTemplate RefNavTabletWorkflowMasterPage = null;
		MyMasterDetailPageTemplate RefNavTabletFavoritesMasterPage = null;
        MyMasterDetailPageTemplate RefNavTabletDocumentTrayMasterPage = null;
        MyMasterDetailPageTemplate RefNavTabletCheckoutMasterPage = null;

        /// <summary>
        /// Session values shared through statics. Logout blanks Token but leaves the other values
        /// as they were.
        /// </summary>
        public static string Token;
		public static string CustomerCode;
		public static string ServerURL;
		public static string ConnectTo;
		public static string CabinetUserName;
		public static int CabinetUserID;
        /// <summary>
        /// At most one of these two is non-null after a save, because every saver sets one and
        /// clears the other. Restore code can therefore test them in either order without picking a
        /// stale page.
        /// </summary>
        private Page LastPageNonTablet = null;
        private MasterDetailPage LastMasterDetailPageTablet = null;
		public static ExtractionColorMode DocumentPreviewColorMode;
		public static ExtractionSizeMode DocumentPreviewSizeMode;
		/// <summary>
		/// Set to true by every non-phone Show* call and not set back to false in this class.
		/// HandleLogoutCleanUP and HandleMessageFavoriteToggled use it to choose which set of
		/// cached pages to walk.
		/// </summary>
		public static bool IsSplitView = false;


        #region "Handle Incomming File"
        /// <summary>
        /// Runs when the shared library raises its global invalid-token event. While the login page
        /// or the re-sign-in page is showing it does nothing, so a repeated expiry does not stack
        /// another re-sign-in screen on top. Otherwise it saves the current page so SetPageBackToLastPage or ReLoginOk
        /// can bring the user back after signing in again.
        /// </summary>
        void HandleGlobalInvalidTokenEvent(object sender, EventArgs e)
		{
			// LoginPage is matched by exact type, so a subclass of it would not count. The
			// re-sign-in page is matched with is.
			if (MainPage.GetType() != typeof(LoginPage) && !(MainPage is HandleInvalidTokenPage))
			{
                // Master-detail pages go into the tablet slot and any other page into the phone
                // slot. The opposite slot is cleared each time.
                if (MainPage is MasterDetailPage)
                {
                    LastPageNonTablet = null;
                    LastMasterDetailPageTablet = MainPage as MasterDetailPage;
                    // The re-sign-in page receives this App instance, through which it can reach
                    // ReLoginOk or SetPageBackToLastPage.
                    MainPage = new HandleInvalidTokenPage(this);
                }
                else
                {
                    LastMasterDetailPageTablet = null;
                    LastPageNonTablet = MainPage;
                    MainPage = new HandleInvalidTokenPage(this);
                }
			}
		}

        /// <summary>
        /// Used by OnStart for the iOS message, with the full file path. It saves the current page
        /// the same way the token handler does, then shows the open-from-another-app screen. Unlike
        /// the token handler, it does not check what is showing. If a second file arrives while
        /// that screen is up, the screen itself is saved as the page to return to.
        /// </summary>
        public void HandleIncommingFile(string urlpassed, int CabinetID, int DocumentID)
        {
            if (MainPage is MasterDetailPage)
            {
                LastPageNonTablet = null;
                LastMasterDetailPageTablet = MainPage as MasterDetailPage;
            }
            else
            {
                LastMasterDetailPageTablet = null;
                LastPageNonTablet = MainPage;
            }
            MainPage = new HandleOpenFromAnotherApp(urlpassed, CabinetID, DocumentID);
        }

        /// <summary>
        /// Stream variant used by OnStart for the Android message, which passes the stream and only
        /// the file name taken from the full path. The stream is handed to the new page as is.
        /// </summary>
        public void HandleIncommingFile(Stream FilePassedAsStream, string FileName, int CabinetID, int DocumentID)
        {
            if (MainPage is MasterDetailPage)
            {
                LastPageNonTablet = null;
                LastMasterDetailPageTablet = MainPage as MasterDetailPage;
            }
            else
            {
                LastMasterDetailPageTablet = null;
                LastPageNonTablet = MainPage;
            }
            MainPage = new HandleOpenFromAnotherApp(FilePassedAsStream, FileName, CabinetID, DocumentID);
        }
        #endregion
        #region "Init"
        public App()
		{
            //Default culture to en-US                        
            System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
            // Makes en-US the default thread culture for the app domain, so number and date
            // formatting do not follow the device locale.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = ci;

			// Loads the XAML resources that the Show* methods later read, such as
			// DefaultNavigationPageStyle. It must therefore run before any section page is built.
			InitializeComponent();

            // Starts with no client, so CanCreateNewPostLoginPart reports false until one is
            // assigned.
            YogaClient = null;

			// An exception from idiom detection, the event subscription or building the login page
			// is shown as a padded label with its message, instead of leaving MainPage unset.
			try
			{
				// Read once here. All Show* methods branch on this cached value rather than asking
				// the device again.
				DetectedIdiom = Device.Idiom;
				// Register for the Global invalid token event
				Cabinet.Portable.clsCabinetCommon.GlobalEvent.InvalidTokenEvent += HandleGlobalInvalidTokenEvent;
				MainPage = new LoginPage();
			}
			catch (Exception ex)
			{
				MainPage = new ContentPage
				{
					Content = new Label
					{
						Text = ex.Message
					},
					Padding = new Thickness(25)
				};
			}
		}
        /// <summary>
        /// Attached to every phone navigation page, so a page popped off the back stack is
        /// disposed. Only the four listed page types are disposed, matched by exact type, so
        /// subclasses and other pages are left alone. Exceptions thrown from Dispose are swallowed
        /// so that a failing page cannot break the pop.
        /// </summary>
        private void RefNavPage_Popped(object sender, NavigationEventArgs e)
        {
            try
            {
                if (e.Page.GetType() == typeof(FolderPage))
                {
                    ((FolderPage)e.Page).Dispose();
                }
                else if (e.Page.GetType() == typeof(DocumentPage))
                {
                    ((DocumentPage)e.Page).Dispose();
                }
                else if (e.Page.GetType() == typeof(IxbeLio.UI.CabinetUI.CabinetInformationPage))
                {
                    ((IxbeLio.UI.CabinetUI.CabinetInformationPage)e.Page).Dispose();
                }
                else if (e.Page.GetType() == typeof(DocPreviewPage))
                {
                    ((DocPreviewPage)e.Page).Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region "Handle Menu Clicks"
        /// <summary>
        /// Show Cabinet Menu Page
        /// </summary>
        public void ShowCabinetPage()
        {
            // Phones get a navigation page built once and reused. Android also gets the shared
            // DefaultNavigationPageStyle resource. The Popped handler is attached only at
            // creation, so returning to the section does not add it twice.
            if (DetectedIdiom == TargetIdiom.Phone)
            {
                if (RefNavCabinetPage == null)
                {
                    RefNavCabinetPage = new CustomNavigationPage(new IxbeLio.UI.Cabinet.CabinetPage() { iml = this });
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        RefNavCabinetPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
                    }
                    RefNavCabinetPage.Popped += RefNavPage_Popped;
                }
                MainPage = RefNavCabinetPage;
            }
            else
            {
                // Any non-phone idiom counts as split view. The tablet template receives this App
                // and is likewise built once.
                IsSplitView = true;
                if (RefNavTabletCabinetMasterPage == null)
                {
                    RefNavTabletCabinetMasterPage = new TabletUI.TabletCabinetMainPage(this);
                }
                RefNavTabletCurrentMasterPage = RefNavTabletCabinetMasterPage;
                MainPage = RefNavTabletCabinetMasterPage;
            }
            // Forces a full collection after MainPage is swapped, so the replaced section's
            // released objects can be reclaimed. Cabinet, Search and Workflow do this; Favorites,
            // Document Tray and Checkout do not.
            GC.Collect(GC.MaxGeneration);
        }
		/// <summary>
		/// Show Search Menu Page
		/// </summary>
		public void ShowSearchPage()
		{
			// Same lazy build and reuse as ShowCabinetPage. The search page also receives this App
			// through iml.
			if (DetectedIdiom == TargetIdiom.Phone)
			{
				if (RefNavSearchPage == null)
				{
					RefNavSearchPage = new CustomNavigationPage(new UI.Search.SearchPage() { iml = this });
					if (Device.RuntimePlatform == Device.Android)
					{ 
						RefNavSearchPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
					}
					RefNavSearchPage.Popped += RefNavPage_Popped;
				}
                MainPage = RefNavSearchPage;
            }
			else
			{
				IsSplitView = true;
				if (RefNavTabletSearchMasterPage == null)
				{
					RefNavTabletSearchMasterPage = new TabletUI.TabletSearchMainPage(this);
				}
                RefNavTabletCurrentMasterPage = RefNavTabletSearchMasterPage;
                MainPage = RefNavTabletSearchMasterPage;
			}
			GC.Collect(GC.MaxGeneration);
		}
		/// <summary>
		/// Show Favorites Menu Page
		/// </summary>
		public void ShowFavoritesPage()
		{
			// The favorites page receives this App through its constructor rather than through
			// iml.
			if (DetectedIdiom == TargetIdiom.Phone)
			{
				if (RefNavFavoritesPage == null)
				{
					RefNavFavoritesPage = new CustomNavigationPage(new UI.Favorites.MainFavoritesPage(this));
					if (Device.RuntimePlatform == Device.Android)
					{
						RefNavFavoritesPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
					}
					RefNavFavoritesPage.Popped += RefNavPage_Popped;
				}
				MainPage = RefNavFavoritesPage;
			}
			else
			{
				IsSplitView = true;
				if (RefNavTabletFavoritesMasterPage == null)
				{
					RefNavTabletFavoritesMasterPage = new TabletUI.TabletFavoritesMainPage(this);
				}
                RefNavTabletCurrentMasterPage = RefNavTabletFavoritesMasterPage;
                // In portrait the master pane is opened before the page is shown, so the list is
                // visible and not only the detail. The IsSplitView test always passes here because
                // it was set two lines earlier.
                if (IsSplitView && ReusableItems.IsPortrait())
                    RefNavTabletFavoritesMasterPage.IsPresented = true;
                MainPage = RefNavTabletFavoritesMasterPage;
			}
		}
		/// <summary>
		/// Show Cabinet Workflow Page
		/// </summary>
		public void ShowWorkflowPage()
		{
			// Same pattern as the other sections. The workflow page takes this App through its
			// constructor.
			if (DetectedIdiom == TargetIdiom.Phone)
			{
				if (RefNavWorkflowPage == null)
				{
					RefNavWorkflowPage = new CustomNavigationPage(new IxbeLio.UI.Workflow.WorkflowPage(this));
					if (Device.RuntimePlatform == Device.Android)
					{
						RefNavWorkflowPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
					}
					RefNavWorkflowPage.Popped += RefNavPage_Popped;
				}
                MainPage = RefNavWorkflowPage;
            }
			else
			{
				IsSplitView = true;
				if (RefNavTabletWorkflowMasterPage == null)
				{
					RefNavTabletWorkflowMasterPage = new TabletUI.TabletWorkflowMainPage(this);
				}
                RefNavTabletCurrentMasterPage = RefNavTabletWorkflowMasterPage;
                MainPage = RefNavTabletWorkflowMasterPage;
			}
			GC.Collect(GC.MaxGeneration);
		}
        /// <summary>
		/// Show Document Tray Page
		/// </summary>
		public void ShowDocumentTrayPage()
        {
            // The phone document tray page is built with false and no App reference, unlike the
            // other sections. Its tablet template does receive this App.
            if (DetectedIdiom == TargetIdiom.Phone)
            {
                if (RefNavDocumentTrayPage == null)
                {
                    RefNavDocumentTrayPage = new CustomNavigationPage(new UI.DocumentTray.DocumentTrayPage(false));
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        RefNavDocumentTrayPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
                    }
                    RefNavDocumentTrayPage.Popped += RefNavPage_Popped;
                }
                MainPage = RefNavDocumentTrayPage;
            }
            else
            {
                IsSplitView = true;
                if (RefNavTabletDocumentTrayMasterPage == null)
                {
                    RefNavTabletDocumentTrayMasterPage = new TabletUI.TabletDocumentTrayPage(this);
                }
                RefNavTabletCurrentMasterPage = RefNavTabletDocumentTrayMasterPage;
                // As with Favorites, portrait opens the master pane so the tray list shows on
                // arrival.
                if (IsSplitView && ReusableItems.IsPortrait())
                    RefNavTabletDocumentTrayMasterPage.IsPresented = true;
                MainPage = RefNavTabletDocumentTrayMasterPage;
            }
        }
        /// <summary>
		/// Show Checkout Page
		/// </summary>
		public void ShowCheckoutPage()
		{
			// Same lazy build and reuse. In portrait the tablet branch opens the master pane, as
			// Favorites and Document Tray do.
			if (DetectedIdiom == TargetIdiom.Phone)
			{
				if (RefNavCheckoutPage == null)
				{
					RefNavCheckoutPage = new CustomNavigationPage(new UI.Checkout.CheckoutPage(this));
					if (Device.RuntimePlatform == Device.Android)
					{
						RefNavCheckoutPage.Style = (Xamarin.Forms.Application.Current.Resources["DefaultNavigationPageStyle"] as Style);
					}
					RefNavCheckoutPage.Popped += RefNavPage_Popped;
				}
                MainPage = RefNavCheckoutPage;
            }
			else
			{
				IsSplitView = true;
				if (RefNavTabletCheckoutMasterPage == null)
				{
					RefNavTabletCheckoutMasterPage = new TabletUI.TabletCheckoutMainPage(this);
				}
                RefNavTabletCurrentMasterPage = RefNavTabletCheckoutMasterPage;
                if (IsSplitView && ReusableItems.IsPortrait())
                    RefNavTabletCheckoutMasterPage.IsPresented = true;
                MainPage = RefNavTabletCheckoutMasterPage;
			}
		}
        /// <summary>
        /// Returns to the last page shown (for Login it would be the first page on the MainPage
        /// For Re-login it would be the last page)
        /// </summary>
        public void SetPageBackToLastPage()
        {
            // Restores whichever saved page is set, preferring the phone one. With neither saved
            // it does nothing and the current page stays. The saved slots are not cleared, so a
            // second call shows the same page again.
            if (LastPageNonTablet != null || LastMasterDetailPageTablet != null)
            {
                if (LastPageNonTablet != null)
                {
                    MainPage = LastPageNonTablet;
                }
                else if (LastMasterDetailPageTablet != null)
                {
                    MainPage = LastMasterDetailPageTablet;
                }
            }
        }
        /// <summary>
        /// Signs back into the server again (used when we logout while in progress of a download)
        /// </summary>
        public async void ReLoginOk()
        {
            // When no page was saved, it falls back to LoginOk, which picks the starting section.
            // Otherwise the saved page comes back with its navigation stack intact. Any exception,
            // including one from that first LoginOk, leads to one more LoginOk call.
            try
            {
                if (LastPageNonTablet == null && LastMasterDetailPageTablet == null)
                {
                    await LoginOk();
                }
                else if (LastPageNonTablet != null)
                {
                    MainPage = LastPageNonTablet;
                }
                else if (LastMasterDetailPageTablet != null)
                {
                    MainPage = LastMasterDetailPageTablet;
                }
                else
                {
                    await LoginOk();
                }
            }
            catch (Exception ex)
            {
                await LoginOk();
            }
        }
        /// <summary>
        /// Login was successful
        /// </summary>
        public async Task LoginOk()
        {
            try
            {
                // GetInitialPageTypeToShow chooses the starting section. Share and any value not
                // listed open the cabinet section, as does any exception while reading the setting
                // or building the page.
                switch (LocalSettingsHelper.GetInitialPageTypeToShow())
                {
                    case IxbeLioPages.Cabinet:
                        ShowCabinetPage();
                        break;
                    case IxbeLioPages.Search:
                        ShowSearchPage();
                        break;
                    case IxbeLioPages.Workflow:
                        ShowWorkflowPage();
                        break;
                    case IxbeLioPages.Favorites:
                        ShowFavoritesPage();
                        break;
                    case IxbeLioPages.Share:
                        ShowCabinetPage();
                        break;
                    default:
                        ShowCabinetPage();
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowCabinetPage();
            }

            //Short delay after showing the page so that updates of the opened page do not run too early.
            await Task.Delay(200);
        }
        /// <summary>
        /// Pops the current page from the nav stack (if phone)
        /// </summary>
        public void DoAPopAsync()
        {
            // Discards the returned task, so this returns before the pop completes and any
            // exception from PopAsync is not observed here. The pop acts on whatever page MainPage
            // currently is.
            _ = MainPage.Navigation.PopAsync();
        }
        /// <summary>
        /// Logs out of the application
        /// </summary>
        public void Logout()
        {
            // Disposal runs first, while the cached section references still exist to be walked.
            // Clearing them afterwards means the next Show* call builds fresh pages.
            HandleLogoutCleanUP();
            RefNavCabinetPage = null;
			RefNavSearchPage = null;
			RefNavWorkflowPage = null;
			RefNavFavoritesPage = null;
            RefNavDocumentTrayPage = null;
            RefNavCheckoutPage = null;
            RefNavTabletCabinetMasterPage = null;
			RefNavTabletSearchMasterPage = null;
			RefNavTabletWorkflowMasterPage = null;
			RefNavTabletFavoritesMasterPage = null;
            RefNavTabletDocumentTrayMasterPage = null;
            RefNavTabletCheckoutMasterPage = null;
            RefNavTabletCurrentMasterPage = null;
            // Only the token is blanked. CustomerCode, ServerURL, the user name and the other
            // statics keep their old contents until something overwrites them.
            Token = "";
            // A new login page is created rather than reusing the one from startup.
            MainPage = new LoginPage();
		}

		public void ToggleMasterPageIsPresented()
		{
		}

		/// <summary>
		/// Handle scenario where a new page can in fact replace the current one without pushing (pushing causes scenario where there is a video or camera capture opened
        /// and it causes that control to crash)
		/// </summary>
		/// <returns><c>true</c>, if in place after papge created, was possibled, <c>false</c> otherwise.</returns>
		/// <param name="PageRef">Page reference.</param>
		private bool UpdatePageInPlaceIfPossible(ref Page PageRef)
		{
			// Only a cabinet information page can be updated in place. A folder information page
			// always gets false, so it is replaced, and so does every other type.
			bool bUpdatedInPlace = false;
			// PageRef must not be null here. SetDetailsPage guarantees this because its null test
			// short-circuits before the call.
			if (PageRef.GetType() == typeof(IxbeLio.UI.CabinetUI.CabinetInformationPage))
            {
				bUpdatedInPlace = UpdateCabinetInformationPageInPlaceIfPossible(ref PageRef);
			}
			if (PageRef.GetType() == typeof(IxbeLio.UI.Folder.FolderInformationPage))
			{
                //It was crashing on Android,  so turning this off for now. Caused by the "ItemTapped" with 
                //the Notes pages within Doc Info page and Fol Info page.
				bUpdatedInPlace = false;
			}
			return bUpdatedInPlace;
		}
		private bool UpdateFolderInformationPageInPlaceIfPossible(ref Page PageRef)
		{
			bool bUpdatedInPlace = false;
			var RefMasterDetailPage = MainPage as MasterDetailPage;
			if (RefMasterDetailPage.Detail != null && RefMasterDetailPage.Detail.GetType() == typeof(CustomNavigationPage))
			{
				var CustomPage = (CustomNavigationPage)RefMasterDetailPage.Detail;
				if (CustomPage != null && CustomPage.CurrentPage != null && CustomPage.CurrentPage.GetType() == typeof(IxbeLio.UI.Folder.FolderInformationPage))
				{
					var CurrentPage = (IxbeLio.UI.Folder.FolderInformationPage)CustomPage.CurrentPage;
					var NewPage = PageRef as IxbeLio.UI.Folder.FolderInformationPage;

                    IxbeLio.UI.Folder.FolderInformationPage.CachedFolderInfo = null; //need to wipe out the information (when moving from one folder to another on a tablet they are using the same information cache!!)

                    CurrentPage.CabinetMdl = NewPage.CabinetMdl;
					CurrentPage.Folder = NewPage.Folder;

					CurrentPage.FolIndexesPageIndexesAlreadyLoaded = false;
					CurrentPage.FolTracePageAlreadyLoaded = false;
					CurrentPage.FolNotesLstPageAlreadyLoaded = false;
					CurrentPage.FolMoreInfoPageAlreadyLoaded = false;

					CurrentPage.FolIndexesPage.LoadFolderIndexInformation();
					bUpdatedInPlace = true;
				}
			}
			return bUpdatedInPlace;
		}
		/// <summary>
		/// Expects MainPage to be a MasterDetailPage. It succeeds only when the detail pane is a
		/// CustomNavigationPage whose top page is already a cabinet information page. It then
		/// copies the new page's CabinetID into that visible page and reloads it, so the visible
		/// page is neither disposed nor replaced and the passed-in page is only read. Any other
		/// layout returns false, and the caller swaps the detail instead.
		/// </summary>
		private bool UpdateCabinetInformationPageInPlaceIfPossible(ref Page PageRef)
		{
			bool bUpdatedInPlace = false;
			var RefMasterDetailPage = MainPage as MasterDetailPage;
			if (RefMasterDetailPage.Detail != null && RefMasterDetailPage.Detail.GetType() == typeof(CustomNavigationPage))
			{
				var CustomPage = (CustomNavigationPage)RefMasterDetailPage.Detail;
				if (CustomPage != null && CustomPage.CurrentPage != null && CustomPage.CurrentPage.GetType() == typeof(IxbeLio.UI.CabinetUI.CabinetInformationPage))
				{
					var CurrentPage = (IxbeLio.UI.CabinetUI.CabinetInformationPage)CustomPage.CurrentPage;
					var NewPage = PageRef as IxbeLio.UI.CabinetUI.CabinetInformationPage;
					CurrentPage.CabinetID = NewPage.CabinetID;
					CurrentPage.LoadCabinetInformation();
					bUpdatedInPlace = true;
				}
			}
			return bUpdatedInPlace;
		}

		/// <summary>
		/// Sets the details page to the one passe first in a nav manager (so you can push a screen in and out) if not a tablet.
		/// You can pass MasterCabinetPage for example and it will first check for null (changes to not null) -- amd will push Nav 
		/// on the detail and set that to the detail page as well
		/// </summary>
		/// <param name="PageRef">Page reference.</param>
		public void SetDetailsPage(Page PageRef, bool WrapInNavigationPage = true)
		{
			// A null PageRef skips the in-place check and shows a blank content page holding an
			// empty label. Otherwise, when no in-place update happens, the old detail is disposed
			// first and then replaced, wrapped in a new CustomNavigationPage unless
			// WrapInNavigationPage is false. Example: passing a cabinet information page while one
			// is on top of the detail navigation page only reloads that page with the new
			// CabinetID. Passing a folder page disposes the current detail and installs a fresh
			// navigation page. Any exception is swallowed.
			try{
				if (PageRef == null || !UpdatePageInPlaceIfPossible(ref PageRef))	//Some times the controls just can not be disposed during an on navigation batch of events -- we will try to update the controls instead
				{
                    CleanUpForSetDetailsPage(); //To dispose of some missing controls in this flow (still will reuse the nav page if on phone)
                    var MasterPage = MainPage as MasterDetailPage;
					if (PageRef == null)
						PageRef = new ContentPage { Content = new Label() };

					if (WrapInNavigationPage)
						MasterPage.Detail = new CustomNavigationPage(PageRef);
					else
						MasterPage.Detail = PageRef;
				}
			}
			catch (Exception ex)
			{
				
			}
		}

		/// <summary>
		/// Disposes the detail that is about to be replaced. If the detail itself is one of the
		/// first four listed types, it is disposed directly. If it is a CustomNavigationPage, only
		/// its top page is checked, against a different list that includes folder and document
		/// information pages but not folder or document pages. Pages lower in that stack are not
		/// disposed here. Exceptions are swallowed, so SetDetailsPage still performs the swap
		/// afterwards.
		/// </summary>
		private void CleanUpForSetDetailsPage()
		{
			try{
				var MasterDetail = (MainPage as MasterDetailPage);
				if (MasterDetail != null && MasterDetail.Detail != null)
                {
					if (MasterDetail.Detail.GetType() == typeof(IxbeLio.UI.Folder.FolderPage))
					{
						((IxbeLio.UI.Folder.FolderPage)MasterDetail.Detail).Dispose();
					}
					else if (MasterDetail.Detail.GetType() == typeof(IxbeLio.UI.Document.DocumentPage))
					{
						((IxbeLio.UI.Document.DocumentPage)MasterDetail.Detail).Dispose();
					}
					else if (MasterDetail.Detail.GetType() == typeof(IxbeLio.UI.CabinetUI.CabinetInformationPage))
					{
						((IxbeLio.UI.CabinetUI.CabinetInformationPage)MasterDetail.Detail).Dispose();
					}
					else if (MasterDetail.Detail.GetType() == typeof(IxbeLio.UI.Document.DocPreviewPage))
					{
						((IxbeLio.UI.Document.DocPreviewPage)MasterDetail.Detail).Dispose();
					}
					else if (MasterDetail.Detail.GetType() == typeof(IxbeLio.Common.CustomNavigationPage))
                    {
						var NavPage = (Common.CustomNavigationPage)MasterDetail.Detail;
						if (NavPage != null && NavPage.CurrentPage != null)
						{
							if (NavPage.CurrentPage.GetType() == typeof(IxbeLio.UI.CabinetUI.CabinetInformationPage))
							{
								((IxbeLio.UI.CabinetUI.CabinetInformationPage)NavPage.CurrentPage).Dispose();
							}
							else if (NavPage.CurrentPage.GetType() == typeof(IxbeLio.UI.Folder.FolderInformationPage))
							{
								((IxbeLio.UI.Folder.FolderInformationPage)NavPage.CurrentPage).Dispose();
							}
							else if (NavPage.CurrentPage.GetType() == typeof(IxbeLio.UI.Document.DocumentInformationPage))
							{
								((IxbeLio.UI.Document.DocumentInformationPage)NavPage.CurrentPage).Dispose();
							}
							else if (NavPage.CurrentPage.GetType() == typeof(IxbeLio.UI.Document.DocPreviewPage))
							{
								((IxbeLio.UI.Document.DocPreviewPage)NavPage.CurrentPage).Dispose();
							}
						}
                    }
                }
            }
			catch(Exception ex)
			{

			}
		}

		protected override void OnStart()
		{
            string CurVersion = Xamarin.Essentials.VersionTracking.CurrentVersion;
            string PrevBuild = Xamarin.Essentials.VersionTracking.PreviousBuild;

            // On the first launch of a new build, but not on the very first install, the
            // failed-login flag and the stored active user GUID are cleared.
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchEver)
            {

            }
            else if (Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentBuild)
            {
                Settings.LastLoginAttemptFailed = false;
                Settings.ActiveUserGuid = string.Empty;
            }

            try
            {
                // Copies the stored download-warning limit and switch into the statics, replacing
                // their defaults.
                MaxMBLimitForDownloads = Settings.MaxSizeForDownloadMessageMb;
                MessageForDownloadOverageIsEnabled = Settings.MessageForDownloadOverageIsEnabled;

                // These messages let pages and platform code drive navigation without holding a
                // reference to App. Each subscription uses this App instance as the subscriber.
                MessagingCenter.Subscribe<string>(this, "SetPageBackToLastPage", (sender) =>
                {
                    SetPageBackToLastPage();
                });

                // The iOS message supplies a full file path, which is passed through unchanged.
                MessagingCenter.Subscribe<IxbeLio.ViewModels.HandleIncomingFileModel>(this, "HandleIncommingIOSFile", (sender) =>
                {
                    HandleIncommingFile(sender.FilePathFull, sender.CabinetID, sender.DocumentID);
                });

                // The Android message supplies an open stream. Only the file-name part of its path
                // is passed on.
                MessagingCenter.Subscribe<IxbeLio.ViewModels.HandleIncomingFileModel>(this, "HandleIncommingDroidFile", (sender) =>
                {
                    HandleIncommingFile(sender.FileStream, Path.GetFileName(sender.FilePathFull), sender.CabinetID, sender.DocumentID);
                });

                // Page names are compared after lowercasing and trimming, so " Search " opens
                // search; unknown names do nothing. The handler is async only so that "loginok"
                // can await LoginOk.
                MessagingCenter.Subscribe<string>(this, "ShowPage", async (sender) =>
                {
                    switch (sender.ToLower().Trim())
                    {
                        case "cabinet":
                            ShowCabinetPage();
                            break;
                        case "search":
                            ShowSearchPage();
                            break;
                        case "workflow":
                            ShowWorkflowPage();
                            break;
						case "documenttray":
							ShowDocumentTrayPage();
							break;
                        case "favorites":
                            ShowFavoritesPage();
                            break;
                        case "checkout":
                            ShowCheckoutPage();
                            break;
                        case "logout":
                            Logout();
                            break;
                        case "loginok":
                            await LoginOk();
                            break;
                    }

                });
                // Favorite toggles go to HandleMessageFavoriteToggled, which notifies pages in
                // every cached section.
                MessagingCenter.Subscribe<IxbeLio.ViewModels.FavoriteViewModel>(this, "FavoriteToggled", HandleMessageFavoriteToggled);

                // Starts App Center with Analytics and Crashes after the subscriptions, inside the
                // same try. A failure in any earlier step therefore skips it, and every failure in
                // the block is swallowed.
                AppCenter.Start("android=<android-app-secret>;ios=<ios-app-secret>",
                       typeof(Analytics), typeof(Crashes));



            }
            catch (Exception ex)
            {

            }
		}

        /// <summary>
        /// Cleans up all pages.  Checks them to see if they are a nav page, if so it loops through the stack.
        /// Calls Dispode method, if they port one so that things like videos can be unloaded.
        /// </summary>
        private void HandleLogoutCleanUP()
        {
            // Walks either the tablet templates or the phone navigation pages, chosen by
            // IsSplitView, never both. Five sections are walked in each mode: cabinet, search,
            // favorites, workflow and checkout.
            try
            {
                if (IsSplitView)
                {
                    // Tablet templates expose their inner navigation page through
                    // CustomNavPageRef, so both the template and that reference are checked for
                    // null before walking.
                    if (RefNavTabletCabinetMasterPage != null && RefNavTabletCabinetMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletCabinetMasterPage.CustomNavPageRef;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavTabletSearchMasterPage != null && RefNavTabletSearchMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletSearchMasterPage.CustomNavPageRef;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavTabletFavoritesMasterPage != null && RefNavTabletFavoritesMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletFavoritesMasterPage.CustomNavPageRef;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavTabletWorkflowMasterPage != null && RefNavTabletWorkflowMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletWorkflowMasterPage.CustomNavPageRef;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavTabletCheckoutMasterPage != null && RefNavTabletCheckoutMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletCheckoutMasterPage.CustomNavPageRef;
                        HandlePagesOnLogout(ref NavPage);
                    }
                }
                else
                {
                    if (RefNavCabinetPage != null)
                    {
                        // Copied into a local because HandlePagesOnLogout takes a ref parameter.
                        // The field itself is left unchanged.
                        var NavPage = RefNavCabinetPage;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavFavoritesPage != null)
                    {
                        var NavPage = RefNavFavoritesPage;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavSearchPage != null)
                    {
                        var NavPage = RefNavSearchPage;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavCheckoutPage != null)
                    {
                        var NavPage = RefNavCheckoutPage;
                        HandlePagesOnLogout(ref NavPage);
                    }
                    if (RefNavWorkflowPage != null)
                    {
                        var NavPage = RefNavWorkflowPage;
                        HandlePagesOnLogout(ref NavPage);
                    }
                }
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// Loops thru the navigation stack to handle disposing pages that have the disposable trigger that were
        /// not already dsisposed, such as the one visible on a rotation.
        /// </summary>
        /// <param name="CustomNavigationPageRef">Custom navigation page reference.</param>
        private void HandlePagesOnLogout(ref CustomNavigationPage CustomNavigationPageRef)
        {
            // Disposes every page in the stack, from the root up, whose exact type is one of the
            // seven listed, including the section's own root page. Other types are skipped. The
            // stack is only read, so nothing is popped and the pages remain referenced until
            // Logout drops the section.
            foreach (var page in CustomNavigationPageRef.Navigation.NavigationStack)
            {
                if (page.GetType() == typeof(IxbeLio.UI.Folder.FolderPage))
                {
                    ((IxbeLio.UI.Folder.FolderPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Cabinet.CabinetPage))
                {
                    ((IxbeLio.UI.Cabinet.CabinetPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Document.DocumentPage))
                    {
                    ((IxbeLio.UI.Document.DocumentPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Favorites.MainFavoritesPage))
                    {
                    ((IxbeLio.UI.Favorites.MainFavoritesPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Search.SearchPage))
                    {
                    ((IxbeLio.UI.Search.SearchPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Checkout.CheckoutPage))
                    {
                    ((IxbeLio.UI.Checkout.CheckoutPage)page).Dispose();
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Workflow.WorkflowPage))
                    {
                    ((IxbeLio.UI.Workflow.WorkflowPage)page).Dispose();
                }
            }
        }

        /// <summary>
        /// Receives the favorite toggle message and handles updating all pages that currently exist (to sync the heart)
        /// </summary>
        /// <param name="Favorite">Favorite.</param>
        private void HandleMessageFavoriteToggled(IxbeLio.ViewModels.FavoriteViewModel Favorite)
        {
            // Uses the same section walk as HandleLogoutCleanUP, so every cached page shows the
            // new favorite state, not only the visible one. Sections never opened have no pages
            // and are skipped. An exception from any page stops the rest of the walk and is
            // swallowed.
            try
            {
                if (IsSplitView)
                {
                    if (RefNavTabletCabinetMasterPage != null && RefNavTabletCabinetMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletCabinetMasterPage.CustomNavPageRef;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavTabletSearchMasterPage != null && RefNavTabletSearchMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletSearchMasterPage.CustomNavPageRef;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavTabletFavoritesMasterPage != null && RefNavTabletFavoritesMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletFavoritesMasterPage.CustomNavPageRef;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavTabletWorkflowMasterPage != null && RefNavTabletWorkflowMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletWorkflowMasterPage.CustomNavPageRef;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavTabletCheckoutMasterPage != null && RefNavTabletCheckoutMasterPage.CustomNavPageRef != null)
                    {
                        var NavPage = RefNavTabletCheckoutMasterPage.CustomNavPageRef;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                }
                else
                {
                    if (RefNavCabinetPage != null)
                    {
                        var NavPage = RefNavCabinetPage;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavFavoritesPage != null)
                    {
                        var NavPage = RefNavFavoritesPage;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavSearchPage != null)
                    {
                        var NavPage = RefNavSearchPage;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavCheckoutPage != null)
                    {
                        var NavPage = RefNavCheckoutPage;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                    if (RefNavWorkflowPage != null)
                    {
                        var NavPage = RefNavWorkflowPage;
                        HandlePagesOnFavoriteToggle(ref NavPage, Favorite);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Loops thru the navigation stack to handle doing the toggle call on the pages that need it, such as the one on the heart
        /// after a toggle :)
        /// </summary>
        /// <param name="CustomNavigationPageRef">Custom navigation page reference.</param>
        /// <param name="Favorite">Favorite.</param>
        private void HandlePagesOnFavoriteToggle(ref CustomNavigationPage CustomNavigationPageRef, IxbeLio.ViewModels.FavoriteViewModel Favorite)
        {
            // Same exact-type dispatch as HandlePagesOnLogout, but over six types; cabinet pages
            // are not notified. Each page receives the same FavoriteViewModel instance.
            foreach (var page in CustomNavigationPageRef.Navigation.NavigationStack)
            {
                if (page.GetType() == typeof(IxbeLio.UI.Folder.FolderPage))
                {
                    ((IxbeLio.UI.Folder.FolderPage)page).FavoriteToggled(Favorite);
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Document.DocumentPage))
                {
                    ((IxbeLio.UI.Document.DocumentPage)page).FavoriteToggled(Favorite);
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Favorites.MainFavoritesPage))
                {
                    ((IxbeLio.UI.Favorites.MainFavoritesPage)page).FavoriteToggled(Favorite);
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Search.SearchPage))
                {
                    ((IxbeLio.UI.Search.SearchPage)page).FavoriteToggled(Favorite);
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Checkout.CheckoutPage))
                {
                    ((IxbeLio.UI.Checkout.CheckoutPage)page).FavoriteToggled(Favorite);
                }
                else if (page.GetType() == typeof(IxbeLio.UI.Workflow.WorkflowPage))
                {
                    ((IxbeLio.UI.Workflow.WorkflowPage)page).FavoriteToggled(Favorite);
                }
            }
        }
        /// <summary>
        /// Empty, so going to the background leaves MainPage and the cached sections as they are.
        /// </summary>
        protected override void OnSleep()
		{
		}
		/// <summary>
		/// Empty as well. Returning to the foreground shows whatever MainPage was last set to.
		/// </summary>
		protected override void OnResume()
		{
		}
        #endregion
    }
}
