/*
 * Downloads a document from the cabinet server and either hands the file to the device to open in
 * another app or shows it in the in-app previewer, with a tap-to-cancel overlay shown while it
 * runs. Each public operation creates a fresh CancelSource, fetches the document's details, can
 * ask the user to confirm a large download, and then downloads with PBackDL as the progress
 * callback. PBackDL(100, 100) is used as a "finished" signal that hides the overlay and this view,
 * so every exit path calls it. Checkout and undo-checkout raise GlobalEvents notifications so
 * other views can react.
 */
using IxbeLio.Common;
using IxbeLio.UI;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using IxbeLio.UI.Document;
using System.Linq;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadDocumentView : ContentView
    {
        /// <summary>
        /// Used only by ShowPageInDetails in split view; while it is null, the preview page is not
        /// shown there.
        /// </summary>
        public ILoginManager iml = null;

        #region Private Variables
        /// <summary>
        /// Replaced at the start of each operation, so a tap on the overlay cancels only the most
        /// recent download, checkout or undo.
        /// </summary>
        private CancellationTokenSource CancelSource;
        /// <summary>
        /// Starting at 4 makes the first progress callback update the text right away; after that,
        /// PBackDL skips four callbacks and updates on each fifth.
        /// </summary>
        private int UpdateLimit = 4;
        #endregion

        #region Constructors
        public DownloadDocumentView()
        {
            InitializeComponent();
        } 
        #endregion

        #region Public Methods
        /// <summary>
        /// Download a document and call OpenInFor.
        /// </summary>
        public async void OpenInForDocument(int CabinetID, int DocumentID, bool IsCheckout = false)
        {
            try
            {
                this.IsVisible = true;
                ViewTapOut.TapOutMessage = "Getting file.  Please Wait...";
                ViewTapOut.IsVisible = true;

                CancelSource = new CancellationTokenSource();
                global::Cabinet.Portable.clsDocument PCLDL = new global::Cabinet.Portable.clsDocument();

                global::Cabinet.Portable.Models.Document.DocumentModel dInfo = await PCLDL.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, DocumentID);

                // With a limit of 25 MB the threshold is 25 * 1024 * 1024 = 26,214,400 bytes, and
                // a file of exactly that size already triggers the prompt.
                if (App.MessageForDownloadOverageIsEnabled == true && dInfo.FileSize >= (App.MaxMBLimitForDownloads * 1024 * 1024))
                {
                    if (await Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Document is >= " + App.MaxMBLimitForDownloads.ToString() + " MB.  Are you sure you want to continue?", "Yes", "No") == false)
                    {
                        // Hides the overlay before returning, because the user has declined the
                        // download.
                        PBackDL(100, 100);
                        return;
                    }
                }

                //File name to save to...
                String DocumentTitleAndExt = dInfo.Title + "." + dInfo.ExtensionName.Replace(".", "").Trim();
                // A title "Report" with extension ".pdf" gives "Report.pdf". If the current user
                // already holds the checkout, it becomes "ReportCID3DID42.pdf" so the file name
                // carries the cabinet and document IDs.
                if (dInfo.StatusID == (int)Enumerations.Status.CheckedOut && dInfo.StatusUserID == App.CabinetUserID)
                {
                    DocumentTitleAndExt = String.Format("{0}CID{1}DID{2}.{3}", dInfo.Title, dInfo.CabinetID, dInfo.DocumentID, dInfo.ExtensionName.Replace(".", "").Trim());
                }

                Stream streamDL;

                if (IsCheckout == true)
                {
                    //In case of checkin use alt file name...
                    DocumentTitleAndExt = String.Format("{0}CID{1}DID{2}.{3}", dInfo.Title, dInfo.CabinetID, dInfo.DocumentID, dInfo.ExtensionName.Replace(".", "").Trim());

                    // Stays false when the document is already checked out by anyone, so that case
                    // reaches the "not checked out" message below and no download takes place.
                    Boolean blnCO = false;
                    if (dInfo.StatusID != (int)Enumerations.Status.CheckedOut)
                    {
                        blnCO = await new clsCheckout().CheckoutDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, dInfo.CabinetID, dInfo.DocumentID, "Checked out by user " + App.CabinetUserName + " on the Galtarix SellaLix Mobile.");
                        if (blnCO == true)
                        {
                            GlobalEvents.FireDocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum.Checkout, dInfo.CabinetID, dInfo.FolderID, dInfo.DocumentID, (int)Enumerations.Status.CheckedOut, App.CabinetUserID, App.CabinetUserName);
                        }
                    }

                    if (blnCO == false)
                    {
                        PBackDL(100, 100);
                        await Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Document not checked out for edit.", "Ok");
                        return;
                    }
                }

                // Runs only after any checkout has succeeded. PBackDL receives byte progress while
                // the download runs.
                streamDL = await PCLDL.DownloadDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, dInfo, PBackDL);

                // Hides the overlay once the download call returns, whether or not a usable stream
                // came back.
                PBackDL(100, 100);

                // An empty or unreadable stream is treated as a failure and reported through the
                // catch block below.
                if (streamDL != null && streamDL.CanRead == true && streamDL.Length > 0)
                {
                    DependencyService.Get<IDirectoryIO>().SaveAndOpenDocument(ToFileName(DocumentTitleAndExt), streamDL);
                }
                else
                {
                    throw new Exception("Unable to get document.");
                }
            }
            catch (Exception exp)
            {
                // Errors from the server calls, the alert or the throw above all end here, so the
                // overlay is cleared before the message is shown.
                PBackDL(100, 100);
                await Application.Current.MainPage.DisplayAlert(App.NameOfApp, exp.Message, "Ok");
            }
        }

        /// <summary>
        /// Call download document, but don't call OpenIn..  Use local viewer instead...
        /// </summary>
        public async void DownloadDocumentAndDoLocalPreview(int CabinetID, int DocumentID)
        {
            try
            {
                this.IsVisible = true;
                ViewTapOut.TapOutMessage = "Getting file.  Please Wait...";
                ViewTapOut.IsVisible = true;

                CancelSource = new CancellationTokenSource();
                global::Cabinet.Portable.clsDocument PCLDL = new global::Cabinet.Portable.clsDocument();

                global::Cabinet.Portable.Models.Document.DocumentModel dInfo = await PCLDL.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, DocumentID);

                if (App.MessageForDownloadOverageIsEnabled == true && dInfo.FileSize >= (App.MaxMBLimitForDownloads * 1024 * 1024))
                {
                    if (await Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Document is >= " + App.MaxMBLimitForDownloads.ToString() + " MB.  Are you sure you want to continue?", "Yes", "No") == false)
                    {
                        PBackDL(100, 100);
                        return;
                    }
                }

                // The "LP_" prefix, plus lowercasing when the file is saved, turns "Report.pdf"
                // into "lp_report.pdf" in the TEMP directory.
                String DocumentTitleAndExt = "LP_" + dInfo.Title + "." + dInfo.ExtensionName.Replace(".", "").Trim();

                Stream streamDL;
                streamDL = await PCLDL.DownloadDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, dInfo, PBackDL);

                PBackDL(100, 100);

                if (streamDL != null && streamDL.CanRead == true && streamDL.Length > 0)
                {
                    // The file is saved and the page is opened on the main thread. This block runs
                    // after the outer try has ended, so it needs its own catch to report errors.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            LocalPreviewer PagePreview = new LocalPreviewer(DependencyService.Get<IDirectoryIO>().SaveFileToDirectory(streamDL, "TEMP", ToFileName(DocumentTitleAndExt.ToLower().Trim())));

                            // Outside split view the previewer opens as a modal page. In split
                            // view it is placed in the detail area through iml.
                            if (App.IsSplitView == false)
                            {

                                await Navigation.PushModalAsync(PagePreview);
                            }
                            else
                            {
                                ShowPageInDetails(PagePreview);
                            }
                        }
                        catch (Exception exp)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, exp.Message, "Ok");
                        }
                    });
                }
                else
                {
                    throw new Exception("Unable to get document.");
                }
            }
            catch (Exception exp)
            {
                PBackDL(100, 100);
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, exp.Message, "Ok");
            }
        }

        /// <summary>
        /// Replaces each invalid file-name character, and both slash kinds, with an underscore. For
        /// example, "Q1/Q2.pdf" becomes "Q1_Q2.pdf", and a name of "." or ".." becomes "_". Other
        /// characters, including dots, are kept.
        /// </summary>
        private static String ToFileName(String Name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            String result = new String(Name.Select(c => (invalid.Contains(c) || c == '/' || c == '\\') ? '_' : c).ToArray());
            if (result == "." || result == "..")
            {
                result = "_";
            }
            return result;
        }

        /// <summary>
        /// If iml is null, nothing happens. Exceptions from SetDetailsPage are shown as an alert
        /// rather than passed up.
        /// </summary>
        private async void ShowPageInDetails(Page ThePage)
        {
            try
            {
                if (iml != null)
                {
                    iml.SetDetailsPage(ThePage, false);
                }
            }
            catch (Exception exp)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, exp.Message, "Ok");
            }
        }

        /// <summary>
        /// Returns false only for the msg extension, compared after trimming, lowercasing and
        /// removing dots, so ".MSG " also counts. Every other extension returns true.
        /// </summary>
        public Boolean IsSupportedInternalPreview(DocumentViewModel DocMdl)
        {
            Boolean Results = true;
            if (DocMdl.ExtensionName.Trim().ToLower().Replace(".", "") == "msg")
            {
                Results = false;
            }
            else
            {
                Results = true;
            }
            return Results;
        }

        /// <summary>
        /// Triggers cancellation of the tokens passed to the server calls of the current operation.
        /// Any exception from Cancel is ignored.
        /// </summary>
        private void ViewTapOut_TapOutRequested()
        {
            try
            {
                if (CancelSource != null)
                {
                    CancelSource.Cancel();
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// This code is a callback function from the PCL.  This allows this App to update the UI as Progress occurs..
        /// </summary>
        /// <param name="Position">Current Bytes Downloaded or Uploaded</param>
        /// <param name="total">Total Bytes pending.</param>
        private void PBackDL(long Position, long total)
        {
            // Progress can arrive off the UI thread, so all overlay changes are marshalled to the
            // main thread.
            Device.BeginInvokeOnMainThread(() => 
            {
                // Any call with both values equal to 100 is taken as completion, not as progress.
                // It clears and hides the overlay and this view.
                if (Position == 100 && total == 100)
                {
                    ViewTapOut.TapOutMessage = "";
                    ViewTapOut.IsVisible = false;
                    this.IsVisible = false;
                    return;
                }

                // Throttles updates to the message text: counts 0 to 3 only increment, and at 4
                // the text is rewritten and the counter resets.
                if (UpdateLimit < 4)
                {
                    UpdateLimit = UpdateLimit + 1;
                }
                else
                {
                    ViewTapOut.TapOutMessage = "Getting file. " + Position.ToString() + " of " + total.ToString();
                    UpdateLimit = 0;
                }
            });
        }

        /// <summary>
        /// Does no server work. It only tells the user how to send the edited file back to this
        /// app: the wording is "Share" on Android and "Open In" on other platforms.
        /// </summary>
        public async void CheckIn()
        {
            String ShareDisplayText = "Open In";
            if (Device.RuntimePlatform == Device.Android)
            {
                ShareDisplayText = "Share";
            }
            await Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Please use the \"" + ShareDisplayText + "\" feature from the app used to edit this document and then select " + App.NameOfApp + ".", "Ok");
        }

        public async void UndoCheckout(Int32 CabinetID, Int32 DocumentID)
        {
            try
            {
                ViewTapOut.IsVisible = true;
                CancelSource = new CancellationTokenSource();
                clsDocument PCLDL = new clsDocument();
                global::Cabinet.Portable.Models.Document.DocumentModel DocMdl;
                // The document is fetched first so the undo-checkout event can carry its FolderID.
                DocMdl = await PCLDL.GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, DocumentID);
                if (await new clsCheckout().UndoCheckoutDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, CabinetID, DocumentID, "Document checkout undone by user \"" + App.CabinetUserName.Trim() + "\"") == true)
                {
                    // Raised only when the server reports success. The overlay is then hidden by
                    // the finally block.
                    GlobalEvents.FireDocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum.UndoCheckout, CabinetID, DocMdl.FolderID, DocumentID);
                }
                else
                {
                    ViewTapOut.IsVisible = false;
                    await Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Undo document checkout failed.", "Ok");
                }
            }
            catch (Exception exp)
            {
                ViewTapOut.IsVisible = false;
                await Application.Current.MainPage.DisplayAlert(App.NameOfApp, exp.Message, "Ok");
            }
            finally
            {
                // Runs on every path, so the overlay is hidden even after success, where no other
                // line hides it.
                ViewTapOut.IsVisible = false;
            }
        }
        #endregion
    }
}
