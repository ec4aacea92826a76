/*
 * Uploads a file handed over by another app, checking it in against a given cabinet and document
 * ID, then leaves the page. One constructor takes a file path and gets its stream from the
 * platform IDirectoryIO service. The other takes an open stream and a file name. Both show the
 * name, make the back button send "SetPageBackToLastPage", and start the check-in without awaiting
 * it. On success the document is fetched again and a global event is raised. On failure the user
 * can copy the file into the "DocumentTray" directory.
 */
using System;
using Xamarin.Forms;
using Cabinet.Portable.Models.Document;
using IxbeLio.Common;
using System.IO;

namespace IxbeLio
{
    public partial class HandleOpenFromAnotherApp : ContentPage
    {
        public HandleOpenFromAnotherApp(string urlpassed, int CabinetID, int DocumentID)
        {
            InitializeComponent();

            // The page style is applied only when an application instance exists.
            if (Xamarin.Forms.Application.Current != null)
            {
                this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            }

            // Only the name part of the path is shown, e.g. "/data/in/report.pdf" gives
            // "report.pdf".
            lblMain.Text = Path.GetFileName(urlpassed);

            // The back button uses the same message the check-in sends when it finishes, so both
            // leave the page the same way.
            btnBack.Clicked += (a,b) => {
                MessagingCenter.Send<string>("", "SetPageBackToLastPage");
            };

            // This call is not awaited, so the constructor returns while the upload is still
            // running.
            CheckTheDocumentIn(urlpassed, CabinetID, DocumentID);
        }

        public HandleOpenFromAnotherApp(Stream FilePassedAsStream, string FileName, int CabinetID, int DocumentID)
        {
            InitializeComponent();

            if (Xamarin.Forms.Application.Current != null)
            {
                this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            }

            lblMain.Text = FileName;

            btnBack.Clicked += (a, b) => {
                MessagingCenter.Send<string>("", "SetPageBackToLastPage");
            };

            CheckTheDocumentIn(FilePassedAsStream, FileName, CabinetID, DocumentID);
        }

        /// <summary>
        /// This overload is used when the caller already holds the file as a stream, so only the
        /// name is needed for the extension and the tray copy.
        /// </summary>
        async void CheckTheDocumentIn(Stream FilePassedAsStream, string FileName, int CabinetID, int DocumentID )
        {
            try
            {
                // The overlay covers the page during the upload, and the finally block hides it on
                // every path.
                ViewTapOut.TapOutMessage = "Please wait.  Uploading Document.";
                ViewTapOut.IsVisible = true;

                // The extension keeps its dot ("report.pdf" gives ".pdf") and is empty when the
                // name has none.
                string FileExtension = Path.GetExtension(FileName);

                Cabinet.Portable.clsDocument client = new Cabinet.Portable.clsDocument();
                bool retval = await client.CheckInDocumentAsync(App.ServerURL, App.Token, System.Threading.CancellationToken.None, CabinetID, DocumentID, "From Galtarix SellaLix Mobile", FileExtension, FilePassedAsStream);
                // A false result is a refused check-in. Exceptions go to the catch block instead,
                // which shows the message and does not send the navigation message, so the page
                // stays open.
                if (retval)
                {
                    NotifyScreensOfACheckIn(CabinetID, DocumentID);
                    await DisplayAlert(App.NameOfApp, "Document checked in.", "Ok");
                }
                else
                {
                    bool respose = await DisplayAlert(App.NameOfApp, "Document checked in FAILED!  Do you want to copy the file to the Tray.", "Yes", "No");
                    if (respose)
                    {
                        DependencyService.Get<IDirectoryIO>().SaveFileToDirectory(FilePassedAsStream, "DocumentTray", FileName);
                    }
                }
                // This runs after both the success and the failure branch, so the page is left
                // whether or not the upload worked.
                MessagingCenter.Send<string>("", "SetPageBackToLastPage");
            }
            catch(Exception ex)
            {
                ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// This overload gets the file's stream from the path through the platform service before
        /// uploading.
        /// </summary>
        async void CheckTheDocumentIn(string urlpassed, int CabinetID, int DocumentID )
        {
            try
            {
                ViewTapOut.TapOutMessage = "Please wait.  Uploading Document.";
                ViewTapOut.IsVisible = true;

                Stream FileAsStream = DependencyService.Get<IDirectoryIO>().GetFileStream(urlpassed);

                string FileExtension = Path.GetExtension(urlpassed);

                Cabinet.Portable.clsDocument client = new Cabinet.Portable.clsDocument();
                bool retval = await client.CheckInDocumentAsync(App.ServerURL, App.Token, System.Threading.CancellationToken.None, CabinetID, DocumentID, "From Galtarix SellaLix Mobile", FileExtension, FileAsStream);
                if (retval)
                {
                    NotifyScreensOfACheckIn(CabinetID, DocumentID);
                    await DisplayAlert(App.NameOfApp, "Document checked in.", "Ok");
                }
                else
                {
                    bool respose = await DisplayAlert(App.NameOfApp, "Document checked in FAILED!  Do you want to copy the file to the Tray.", "Yes", "No");
                    if (respose)
                    {
                        // This overload has only the path, so the tray copy takes its name from
                        // the path.
                        string FileName = Path.GetFileName(urlpassed);
                        DependencyService.Get<IDirectoryIO>().SaveFileToDirectory(FileAsStream, "DocumentTray", FileName);
                    }

                }
                MessagingCenter.Send<string>("", "SetPageBackToLastPage");

            }
            catch(Exception ex)
            {
                ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Callers do not await this, so it runs alongside the success alert.
        /// </summary>
        async void NotifyScreensOfACheckIn(int CabinetID, int DocumentID)
        {
            try
            {

                Cabinet.Portable.clsDocument client = new Cabinet.Portable.clsDocument();
                // The document is fetched again because the event below needs its FolderID.
                DocumentModel newDoc = await client.GetDocumentAsync(App.ServerURL, App.Token, System.Threading.CancellationToken.None, CabinetID, DocumentID);

                // An UndoCheckout action is raised, so screens listening on GlobalEvents treat the
                // document as no longer checked out.
                GlobalEvents.FireDocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum.UndoCheckout, CabinetID, newDoc.FolderID, DocumentID);

            }
            catch (Exception)
            {

            }
        }
    }
}
