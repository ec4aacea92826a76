using System;
using Cabinet.Portable.Models;
using IxbeLio.ViewModels;
using Xamarin.Forms;

namespace IxbeLio.UI.Folder
{
    /// <summary>
    /// Code to display folder Information
    /// </summary>

    public partial class FolderInformationPage : CarouselPage
    {
        #region "Vars"

        /// <summary>
        /// Folder Information Startup Page
        /// </summary>
        
        public enum StartInfoPage
        {
            /// <summary>
            /// Values are mapped to pages by the constructor's switch, not by their numeric
            /// position.
            /// </summary>
            Indexes,
            Information,
            Notes,
            Trace,
            None
        }
        #endregion

        #region "Current Cabinet and folder item vars"

        /// <summary>
        /// Reference to Current Cabinet
        /// </summary>

        public CabinetModel CabinetMdl;

        /// <summary>
        /// Reference to Current Folder
        /// </summary>

        public FolderViewModel Folder;

        /// <summary>
        /// Cached Folder Information
        /// </summary>

        public static FolderInfoModel CachedFolderInfo;

        /// <summary>
        /// The folder CachedFolderInfo was fetched for; a tab of another folder fetches its own.
        /// </summary>

        public static FolderViewModel CachedFolder;

        /// <summary>
        /// Get Cabinet ID of Cabinet Item
        /// </summary>

        public int GetCurrentCabinetID
        {
            // Returns 0 when no cabinet is set, for example after Dispose.
            get { return CabinetMdl?.CabinetID ?? 0; }
        }

        /// <summary>
        /// Get Folder ID of Folder Item.
        /// </summary>

        public int GetCurrentFolderID
        {
            // Returns 0 when no folder is set, for example after Dispose.
            get { return Folder?.FolderID ?? 0; }
        }

        #endregion

        #region "Child Pages"

        /// <summary>
        /// Folder Indexes Page
        /// </summary>

        public FolderIndexInfoPage FolIndexesPage;

        /// <summary>
        /// Folder More Information Page
        /// </summary>

        public FolderMoreInformationPage FolMoreInfoPage;

        /// <summary>
        /// Folder Notes List Page
        /// </summary>

        public FolderNotesListPage FolNotesLstPage;

        /// <summary>
        /// Folder Trace Page
        /// </summary>

        public FolderTracePage FolTracePage;

        #endregion

        #region "Dispose"

        /// <summary>
        /// Dispose Resources Used
        /// </summary>

        public void Dispose()
        {
            //Put back to null (this will release Memory Used)

            CabinetMdl = null;
            Folder = null;
            // The field is static, so it is shared by every instance. Clearing it here or in the
            // constructor also clears it for any other open instance.
            CachedFolderInfo = null;
            
            //Remove References

            Children.Remove(FolIndexesPage);
            Children.Remove(FolMoreInfoPage);
            Children.Remove(FolNotesLstPage);
            Children.Remove(FolTracePage);

            //Put back to null (this will release Memory Used)

            FolIndexesPage = null;
            FolMoreInfoPage = null;
            FolNotesLstPage = null;
            FolTracePage = null;
        }

        #endregion

        #region "New Via Title"

        /// <summary>
        /// Bool value to determine if the Page has already been loaded once.
        /// </summary>

        public bool FolIndexesPageIndexesAlreadyLoaded;

        /// <summary>
        /// Bool value to determine if the Page has already been loaded once.
        /// </summary>

        public bool FolMoreInfoPageAlreadyLoaded;

        /// <summary>
        /// Bool value to determine if the Page has already been loaded once.
        /// </summary>

        public bool FolTracePageAlreadyLoaded;

        /// <summary>
        /// Bool value to determine if the Page has already been loaded once.
        /// </summary>

        public bool FolNotesLstPageAlreadyLoaded;

        /// <summary>
        /// FolderInformationPage_CurrentPageChanged
        /// </summary>

        private void FolderInformationPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // The selection handler and the constructor share this routine, so both follow the
            // same load-once rules.
            MY_OnCurrentPageChanged();
        }

        /// <summary>
        /// MY_OnCurrentPageChanged
        /// </summary>

        private void MY_OnCurrentPageChanged()
        {
            try
            {
                // Pages are matched by their Title text, so these strings must equal the child
                // pages' titles exactly. A page whose title matches none of them is neither
                // retitled nor loaded.
                if (CurrentPage.Title == "Folder Indexes")
                {
                    //Set Title Again (for Android)

                    Title = CurrentPage.Title;

                    //Loaded Once

                    if (FolIndexesPageIndexesAlreadyLoaded) return;

                    // The flag is set only after the load returns, so if the load throws, the
                    // exception is swallowed below and the page tries to load again the next time
                    // it is shown.
                    FolIndexesPage.CabinetMdl = CabinetMdl;
                    FolIndexesPage.Folder = Folder;
                    FolIndexesPage.LoadFolderIndexInformation();
                    FolIndexesPageIndexesAlreadyLoaded = true;
                }
                else if (CurrentPage.Title == "More Information")
                {
                    //Set Title Again (for Android)

                    Title = CurrentPage.Title;

                    //Loaded Once

                    if (FolMoreInfoPageAlreadyLoaded) return;

                    FolMoreInfoPage.CabinetMdl = CabinetMdl;
                    FolMoreInfoPage.Folder = Folder;
                    FolMoreInfoPage.LoadFolderMoreInformation();
                    FolMoreInfoPageAlreadyLoaded = true;
                }
                else if (CurrentPage.Title == "Folder Notes")
                {
                    //Set Title Again (for Android)

                    Title = CurrentPage.Title;

                    //Loaded Once

                    if (FolNotesLstPageAlreadyLoaded) return;

                    FolNotesLstPage.CabinetMdl = CabinetMdl;
                    FolNotesLstPage.Folder = Folder;
                    FolNotesLstPage.LoadFolderNoteList();
                    FolNotesLstPageAlreadyLoaded = true;
                }
                else if (CurrentPage.Title == "Folder Trace")
                {
                    //Set Title Again (for Android)

                    Title = CurrentPage.Title;

                    //Loaded Once

                    if (FolTracePageAlreadyLoaded) return;

                    FolTracePage.CabinetMdl = CabinetMdl;
                    FolTracePage.Folder = Folder;
                    FolTracePage.LoadFolderTrace();
                    FolTracePageAlreadyLoaded = true;
                }
            }
            catch (Exception)
            {
                //Do Nothing
            }
        }
        #endregion

        #region "Init"
        
        /// <summary>
        /// Handle the back button (for Android / Windows UWP)
        /// </summary>
        /// <returns></returns>

        protected override bool OnBackButtonPressed()
        {
            //Requirement

            if (App.IsSplitView && Common.ReusableItems.IsPortrait())
            {
                // Returning true consumes the back press, so this page is not popped in portrait
                // split view.
                return true;
            }

            return base.OnBackButtonPressed();
        }

        #region "Constructor"

        /// <summary>
        /// InitializeComponent / Create Class and initialize the required items
        /// </summary>
        /// <param name="CabinetMdl">Take the current Cabinet Model</param>
        /// <param name="Folder">FolderViewModel of the folder</param>
        /// <param name="StartupPage">Folder info Start up page</param>
        
        public FolderInformationPage(CabinetModel CabinetMdl, FolderViewModel Folder,StartInfoPage StartupPage) 
        {
            //Initialize XAML Code
            
            InitializeComponent();

            //Add Child Items

            FolIndexesPage = new FolderIndexInfoPage();
            FolMoreInfoPage = new FolderMoreInformationPage();
            FolNotesLstPage = new FolderNotesListPage();
            FolTracePage = new FolderTracePage();

            // The order in which the pages are added is the order they are swiped through.
            Children.Add(FolIndexesPage);
            Children.Add(FolMoreInfoPage);
            Children.Add(FolNotesLstPage);
            Children.Add(FolTracePage);

            //Requirement for Android (Top Icon Image)

            if (Device.RuntimePlatform == Device.Android)
            {
                // Only Android gets the title icon.
                NavigationPage.SetTitleIconImageSource(this,ImageSource.FromFile("appicon.png"));
            }

            //Reset Cache information

            CachedFolderInfo = null;

            //Set Cabinet Mdl

            this.CabinetMdl = CabinetMdl;
            
            //Set Folder

            this.Folder = Folder;

            //Add Event to View Page

            CurrentPageChanged += FolderInformationPage_CurrentPageChanged;

            //Set Startup ViewPage

            switch (StartupPage)
            {
                case StartInfoPage.Indexes:
                    
                    //Very last page

                    Title = FolIndexesPage.Title;

                    //Set Cabinet Name

                    FolIndexesPage.CabinetMdl = CabinetMdl;

                    //Set Folder Name

                    FolIndexesPage.Folder = Folder;

                    //Load Info (if none given, will display No data available)

                    FolIndexesPage.LoadFolderIndexInformation();

                    //Requirement

                    FolIndexesPageIndexesAlreadyLoaded = true;
                    // The flag is set before this call, so the call only copies the title and does
                    // not load the indexes a second time.
                    MY_OnCurrentPageChanged();

                    break;

                // Setting CurrentPage raises CurrentPageChanged. The handler is attached above,
                // before this switch, so the page loads through it. Moving the subscription below
                // the switch would leave the start page empty.
                case StartInfoPage.Information: 
                    
                    //Set Active startup page

                    CurrentPage = FolMoreInfoPage;
                    break;

                case StartInfoPage.Notes:
                    
                    //Set Active startup page

                    CurrentPage = FolNotesLstPage;
                    break;

                case StartInfoPage.Trace:
                    
                    //Set Active startup page

                    CurrentPage = FolTracePage;
                    break;

                // No page is loaded here; loading waits until the current page changes.
                case StartInfoPage.None:
                    //do nothing

                    break;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>

        ~FolderInformationPage()
        {
        }

        #endregion

        #endregion
    }
}
