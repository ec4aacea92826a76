/*
 * Shows a document's trace entries in a list, reusing a static cache on DocumentInformationPage so
 * the server is only asked when that cache is empty. A caller must set DocumentViewMdl before
 * calling LoadDocumentTraceInformation. That method fills the cache if needed, then shows either
 * the list or a no-records label. Dispose detaches the list's source, binding context and template
 * and clears the page content.
 */
using Cabinet.Portable;
using IxbeLio.ViewModels;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentTracePage : ContentPage
    {
        /// <summary>
        /// Supplies CabinetID and DocumentID for the fetch, so it must be assigned before loading
        /// whenever the cache is still empty.
        /// </summary>
        public DocumentViewModel DocumentViewMdl;

        public DocumentTracePage()
        {
            InitializeComponent();
            this.Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            // The custom navigation bar is linked to this page and shown only on Android in split
            // view.
            if (Device.RuntimePlatform == Device.Android && App.IsSplitView)
            {
                MyNavBar.ParentPage = this;
                MyNavBar.IsVisible = true;
            }
        }

        public void Dispose()
        {
            try
            {
                if (lstDocumentTraceInformation != null)
                {
                    if (lstDocumentTraceInformation.ItemsSource != null)
                    {
                        lstDocumentTraceInformation.ItemsSource = null;
                    }

                    lstDocumentTraceInformation.BindingContext = null;
                    lstDocumentTraceInformation.ItemTemplate = null;

                    lstDocumentTraceInformation = null;
                }

                Content = null;
            }
            catch (Exception)
            {
            }
        }

        //Loads the trace information into the list
        public async void LoadDocumentTraceInformation()
        {
            // Errors stop here because an async void method has no caller that could observe
            // them; the page then shows its no-records label.
            try
            {
                // The cache is shared with DocumentInformationPage, so data it has already fetched
                // is reused here without a second request.
                if (DocumentInformationPage.CachedDocInfoAndTraceData == null)
                {
                    DocumentInformationPage.CachedDocInfoAndTraceData = await new clsDocument().GetDocumentInfoAsync(App.ServerURL, App.Token, default(CancellationToken), DocumentViewMdl.CabinetID, DocumentViewMdl.DocumentID);
                }

                if (DocumentInformationPage.CachedDocInfoAndTraceData.Trace.Count == 0)
                {
                    lblNoInfoFound.IsVisible = true;
                    lstDocumentTraceInformation.IsVisible = false;
                    return;
                }

                lblNoInfoFound.IsVisible = false;
                lstDocumentTraceInformation.IsVisible = true;

                lstDocumentTraceInformation.ItemsSource = DocumentInformationPage.CachedDocInfoAndTraceData.Trace;
                // On Android the list scrolls, without animation, so that the first trace entry
                // sits at the end of the visible area.
                if (Device.RuntimePlatform == Device.Android && DocumentInformationPage.CachedDocInfoAndTraceData.Trace != null && DocumentInformationPage.CachedDocInfoAndTraceData.Trace.Count > 0)
                {
                    lstDocumentTraceInformation.ScrollTo(DocumentInformationPage.CachedDocInfoAndTraceData.Trace[0], ScrollToPosition.End, false);
                }
            }
            catch (Exception)
            {
                lblNoInfoFound.IsVisible = true;
            }
        }
    }
}
