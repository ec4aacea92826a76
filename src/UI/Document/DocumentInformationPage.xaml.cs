/*
 * A carousel page holding two child pages, DocMoreInfoPg and DocTracePg, that show information and
 * trace data for one DocumentViewModel. The two-argument constructor stores the model and the
 * start choice, then SetupPage either loads the information page at once or switches to the trace
 * page. OnCurrentPageChanged loads each child the first time it is shown, and two flags keep it
 * from loading twice. Dispose releases both children and clears the static cache.
 */
using Cabinet.Portable.Models.Document;
using IxbeLio.Common;
using IxbeLio.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentInformationPage : CarouselPage
    {
        /// <summary>
        /// With None, SetupPage neither loads nor switches pages, so loading waits until
        /// OnCurrentPageChanged runs.
        /// </summary>
        public enum StartInfoPage
        {
            Information = 0,
            Trace = 1,
            None = 2
        }

        private StartInfoPage StartupPage = StartInfoPage.None;

        /// <summary>
        /// Set to true only after a load call returns, so each child loads at most once per page
        /// instance.
        /// </summary>
        private bool DocInformationPageAlreadyLoaded = false;
        private bool DocTraceInfoPageAlreadyLoaded = false;

        private DocumentViewModel DocViewMdl;

        /// <summary>
        /// Static, so one value is shared by every instance. SetupPage resets it to null, so a
        /// newly built page discards whatever an earlier page left behind.
        /// </summary>
        public static DocumentInfoModel CachedDocInfoAndTraceData = null;

        /// <summary>
        /// Skips SetupPage and leaves DocViewMdl null, so OnCurrentPageChanged never loads either
        /// child.
        /// </summary>
        public DocumentInformationPage()
        {
            InitializeComponent();
            this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
        }

        public DocumentInformationPage(DocumentViewModel DocViewMdl, StartInfoPage StartupPage)
        {
            InitializeComponent();
            this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            this.DocViewMdl = DocViewMdl;
            this.StartupPage = StartupPage;

            SetupPage();
        }

        /// <summary>
        /// Clears and nulls each cached collection before dropping the cache, then detaches both
        /// children from the carousel.
        /// </summary>
        public void Dispose()
        {
            DocViewMdl = null;

            if (DocMoreInfoPg != null)
                DocMoreInfoPg.Dispose();
            if (DocTracePg != null)
                DocTracePg.Dispose();

            if (CachedDocInfoAndTraceData != null)
            {
                if (CachedDocInfoAndTraceData.Info != null)
                {
                    CachedDocInfoAndTraceData.Info.Clear();
                    CachedDocInfoAndTraceData.Info = null;
                }
                if (CachedDocInfoAndTraceData.Keywords != null)
                {
                    CachedDocInfoAndTraceData.Keywords.Clear();
                    CachedDocInfoAndTraceData.Keywords = null;
                }
                if (CachedDocInfoAndTraceData.Trace != null)
                {
                    CachedDocInfoAndTraceData.Trace.Clear();
                    CachedDocInfoAndTraceData.Trace = null;
                }

                CachedDocInfoAndTraceData = null;
            }

            this.Children.Remove(DocTracePg);
            this.Children.Remove(DocMoreInfoPg);

            DocTracePg = null;
            DocMoreInfoPg = null;
        }

        private void SetupPage()
        {
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));

                // In split view on Android, the information page is loaded here before the switch
                // below gives it DocViewMdl.
                if (App.IsSplitView)
                    DocMoreInfoPg.LoadDocumentInformation();
            }

            CachedDocInfoAndTraceData = null;

            switch (StartupPage)
            {
                case StartInfoPage.Information:
                    {
                        // Loads eagerly and sets the flag, so a later page change does not reload
                        // the information page.
                        Title = DocMoreInfoPg.Title;
                        DocMoreInfoPg.DocumentViewMdl = DocViewMdl;
                        DocMoreInfoPg.LoadDocumentInformation();
                        DocInformationPageAlreadyLoaded = true;
                        break;
                    }
                case StartInfoPage.Trace:
                    {
                        // Changing CurrentPage raises OnCurrentPageChanged, which then loads the
                        // trace page lazily.
                        this.CurrentPage = DocTracePg;
                        break;
                    }
            }
        }

        protected override void OnCurrentPageChanged()
        {
            base.OnCurrentPageChanged();

            if (DocViewMdl != null)
            {
                // If a load throws, the exception is swallowed before the flag is set, so showing
                // that page again retries the load.
                try
                {
                    // Children are told apart only by exact title text; a child with any other
                    // title matches neither branch and loads nothing.
                    if (this.CurrentPage.Title == "Document Info")
                    {
                        Title = this.CurrentPage.Title;

                        if (!DocInformationPageAlreadyLoaded)
                        {
                            DocMoreInfoPg.DocumentViewMdl = DocViewMdl;
                            DocMoreInfoPg.LoadDocumentInformation();
                            DocInformationPageAlreadyLoaded = true;
                        }
                    }
                    else if (this.CurrentPage.Title == "Document Trace")
                    {
                        Title = this.CurrentPage.Title;

                        if (!DocTraceInfoPageAlreadyLoaded)
                        {
                            DocTracePg.DocumentViewMdl = DocViewMdl;
                            DocTracePg.LoadDocumentTraceInformation();
                            DocTraceInfoPageAlreadyLoaded = true;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page stays open in split view
            // while in portrait.
            if (App.IsSplitView && ReusableItems.IsPortrait()) return true;

            return base.OnBackButtonPressed();
        }
    }
}
