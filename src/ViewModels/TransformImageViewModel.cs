/*
 * Shows a document one page at a time as a PNG image inside an HTML web view source, and gets its
 * zoom and pan state from TransformViewModel. InitializePages creates the cancellation source and
 * fetches the page count, then starts loading page 1 and fills in the title and breadcrumbs.
 * LoadPage downloads a page preview and turns it into base64. It keeps that string and hands it to
 * SetPage, which wraps it in HTML and assigns BindToImageSource. Buttons and left or right swipes
 * move CurrentPage within 1..TotalPages, and Dispose clears the kept image and the HTML.
 */
using System;
using System.Text;
using IxbeLio.Common;

namespace IxbeLio.ViewModels
{
    public class TransformImageViewModel : TransformViewModel
    {
        /// <summary>
        /// Created in InitializePages and read by LoadPage for its server call, so InitializePages
        /// must run before any page is loaded.
        /// </summary>
        public System.Threading.CancellationTokenSource CancelSource { get;set; }

        public Xamarin.Forms.HtmlWebViewSource BindToImageSource { get;set;}
        DocumentViewModel CurrentDocument;
        /// <summary>
        /// One-based number of the page last loaded successfully. It changes only after a download
        /// finishes, so a failed load leaves it on the page still shown.
        /// </summary>
        int CurrentPage = 1;
        /// <summary>
        /// Page count from the server. LoadPage treats any value below 1 as no preview and resets
        /// it to 0.
        /// </summary>
        protected int TotalPages;
        /// <summary>
        /// Lets SetPage() with no argument rebuild the HTML for the same page. Dispose clears it.
        /// </summary>
        string Base64StringRepresentationOfTheLastPageLoaded;

        /// <summary>
        /// Only stores the document. No server call happens until InitializePages.
        /// </summary>
        public TransformImageViewModel(DocumentViewModel CurrentDocument)
        {
            LabelDescription = "";
            this.CurrentDocument = CurrentDocument;
        }

        string _LabelDescription;
        public string LabelDescription
        {
            get { return _LabelDescription; }
            set
            {
                _LabelDescription = value;
                NotifyPropertyChanged("LabelDescription");
            }
        }

        string _DocumentTitle;
        public string DocumentTitle
        {
            get { return _DocumentTitle; }
            set
            {
                _DocumentTitle = value;
                NotifyPropertyChanged("DocumentTitle");
            }
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }


        private bool _BreadCrumbsIsVisible;
        public bool BreadCrumbsIsVisible
        {
            get { return _BreadCrumbsIsVisible; }
            set
            {
                _BreadCrumbsIsVisible = value;
                NotifyPropertyChanged("BreadCrumbsIsVisible");
            }
        }

        /// <summary>
        /// Sets the breadcrumbs and breadcrumbs visibility
        /// </summary>
        public void SetBreadCrumbs()
        {
            // Any exception here is swallowed, so a failure leaves the previous title and
            // visibility in place.
            try
            {
                DocumentTitle = CurrentDocument.Title;
                BreadCrumbsIsVisible = IxbeLio.Helpers.Settings.DocumentPreviewBreadCrumbsIsVisible;

            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// It is async void, so callers cannot await it. LoadPage is not awaited either, so
        /// SetBreadCrumbs runs while the first page may still be downloading.
        /// </summary>
        public async void InitializePages()
        {
            try
            {
                CancelSource = new System.Threading.CancellationTokenSource();
                IsLoading = true;

                // The count must be known before LoadPage, which checks it to choose between
                // showing the page and showing the no-preview message.
                TotalPages = await new Cabinet.Portable.clsDocument().GetDocumentPageCountAsync(App.ServerURL, App.Token, CancelSource.Token, CurrentDocument.CabinetID, CurrentDocument.DocumentID);

                LoadPage(CurrentPage);
                SetBreadCrumbs();
            }
            catch (Exception)
            {
                IsLoading = false;
                LabelDescription = "Preview is not available for this document.";
                DocumentTitle = "";


            }
        }

        /// <summary>
        /// This gets used in DocumentView when user navigates away or in the code
        /// </summary>
        public void Dispose()
        {
            // Empties the Html of the current source before dropping the reference, so any view
            // still holding that source object no longer carries the page image.
            Base64StringRepresentationOfTheLastPageLoaded = null;
            if (BindToImageSource != null)
            {
                BindToImageSource.Html = string.Empty;
            }
            BindToImageSource = null;
        }
        

        private async void LoadPage(int PageNumber)
        {
            try
            {
                // Every load resets zoom and pan to scale 1, no translation and a centred anchor,
                // so a new page does not inherit the previous page's zoom.
                IsLoading = true;

                Scale = 1;
                TranslationX = 0;
                TranslationY = 0;

                AnchorX = 0.5;
                AnchorY = 0.5;

                // For example, PageNumber 3 and TotalPages 10 give "3 of 10". With no pages it
                // returns before any server call.
                if (TotalPages >= 1)
                {
                    LabelDescription = string.Format("{0} of {1}", PageNumber.ToString(), TotalPages.ToString());
                }
                else
                {
                    TotalPages = 0;
                    LabelDescription = "Preview is not available for this document.";
                    return;
                }

                // Colour and size modes come from local settings, and no progress callback is
                // passed. The response is copied into memory so it can be converted to base64 in
                // one piece.
                using (var Stream = await new Cabinet.Portable.clsDocument().GetDocumentPreviewAsync(App.ServerURL, App.Token, CancelSource.Token, CurrentDocument.CabinetID, CurrentDocument.DocumentID, PageNumber, default(Cabinet.Portable.clsDocument.ProgressCallback), LocalSettingsHelper.GetDocumentPreviewColorMode(), LocalSettingsHelper.GetDocumentPreviewSizeMode()))
                {
                    using (var ms = new System.IO.MemoryStream())
                    {  
                        Stream.CopyTo(ms);
                        var ImageString = Convert.ToBase64String(ms.ToArray());
                        // Stored before SetPage so a later SetPage() with no argument redraws this
                        // page.
                        Base64StringRepresentationOfTheLastPageLoaded = ImageString;
                        ms.Flush();
                        SetPage(ImageString);
                        
                       

                    }
                    

                    Stream.Flush();

                }
               
                // BindToImageSource is an auto-property with no notification of its own, so the
                // view learns of the new source only through this call.
                NotifyPropertyChanged("BindToImageSource");

                // Updated only after the image arrives, so the catch below can show the page still
                // on screen.
                CurrentPage = PageNumber;
            }
            catch (Exception)
            {
                // The label goes back to the page still shown.
                LabelDescription = string.Format("{0} of {1}", CurrentPage.ToString(), TotalPages.ToString());
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Sets the currently loaded html page view.
        /// </summary>
        /// <param name="Base64Image">Optionally pass a new image to set</param>
        public void SetPage(string Base64Image = "")
        {
            //If no image was passed in, we need to use the same last image we had loaded
            if (String.IsNullOrWhiteSpace(Base64Image))
            {
                //Only set if if we have an image string to use
                if (!String.IsNullOrWhiteSpace(Base64StringRepresentationOfTheLastPageLoaded))
                {
                    // Reached only for an empty or whitespace argument. It rebuilds from the kept
                    // string, and does nothing if none is kept. Its viewport sets only the width,
                    // while the other branch also sets height=device-height.
                    var BitMap = new Xamarin.Forms.HtmlWebViewSource();
                    StringBuilder Html = new StringBuilder();
                    Html.AppendLine("<html>");
                    Html.AppendLine("<head>");
                    Html.AppendLine("   <meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0, maximum-scale=4.0 user-scalable=yes\">");
                    Html.AppendLine("</head>");
                    Html.AppendLine("   <body>");
                    // The image is embedded as a PNG data URI at 100% width so it fills the
                    // viewport width. The viewport allows zoom up to 4x.
                    Html.AppendLine(string.Format("<img alt=\"Embedded Image\" src=\"data:image/png;base64,{0}\" style=\"width:100%\"></img>", Base64StringRepresentationOfTheLastPageLoaded));
                    Html.AppendLine("   </body>");
                    Html.AppendLine("</html>");

                    BitMap.Html = Html.ToString();
                    BindToImageSource = BitMap;
                }
            }
            else
            {
                // This branch does not store the string itself; LoadPage does that before calling
                // here.
                var NewImage = new Xamarin.Forms.HtmlWebViewSource();
                StringBuilder Html = new StringBuilder();
                Html.AppendLine("<html>");
                Html.AppendLine("<head>");
                Html.AppendLine("   <meta name=\"viewport\" content=\"width=device-width,height=device-height, initial-scale=1.0, maximum-scale=4.0 user-scalable=yes\">");
                Html.AppendLine("</head>");
                Html.AppendLine("   <body>");
                Html.AppendLine(string.Format("<img alt=\"Embedded Image\" src=\"data:image/png;base64,{0}\" style=\"width:100%\"></img>", Base64Image));
                Html.AppendLine("   </body>");
                Html.AppendLine("</html>");

                NewImage.Html = Html.ToString();
                BindToImageSource = NewImage;
            }
        }



        /// <summary>
        /// The swipe will be disabled in the page holding us so we will need to use a button
        /// </summary>
        public void LoadPreviousPage()
        {
            // LoadPage does no range check of its own, so the bound lives here and in OnSwiped.
            if (CurrentPage > 1)
            {
                LoadPage(CurrentPage - 1);
            }
        }

        public void LoadNextPage()
        {
            // While TotalPages is 0 this is false for every page, so nothing loads.
            if (CurrentPage < TotalPages)
            {
                LoadPage(CurrentPage + 1);
            }

        }

        protected override void OnSwiped(MR.Gestures.SwipeEventArgs e)
        {
            base.OnSwiped(e);

            // A right swipe goes back and a left swipe goes forward, with the same bounds as the
            // buttons.
            if (e.Direction == MR.Gestures.Direction.Right)
            {
                if (CurrentPage > 1)
                {
                    LoadPage(CurrentPage - 1);
                }
            }
            else if (e.Direction == MR.Gestures.Direction.Left)
            {
                if (CurrentPage < TotalPages)
                {
                    //Load Next Image
                    LoadPage(CurrentPage + 1);
                }
            }
        }

        protected override void OnDoubleTapped(MR.Gestures.TapEventArgs e)
        {
            base.OnDoubleTapped(e);
            // Resets to the same defaults LoadPage uses, without reloading the page.
            Scale = 1;
            TranslationX = 0;
            TranslationY = 0;
            AnchorX = 0.5;
            AnchorY = 0.5;
        }

    }
}
