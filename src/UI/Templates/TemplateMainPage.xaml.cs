/*
 * Runs a four-step modal wizard for filing a document, swapping the view shown in frmMain from
 * template selector to specifications to segments to confirmation, with Back and Next working out
 * the current step from the type of that view. Picking a template builds the specifications view
 * and loads the cabinet and folder models in parallel. Those models, the template view model and
 * the specification IDs then feed the segment step, the confirmation labels and the filing call.
 * Filing follows one of three paths: creating from a template with no upload (ImportType New),
 * uploading TheFile, or uploading every entry of MultiFileListAssets in turn. The caller must set
 * CabinetID, FolderID, ImportType and DocumentFileExtension before the page appears, because
 * OnAppearing uses them to load templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IxbeLio.UI.Templates
{
	public partial class TemplateMainPage : ContentPage
	{
        /// <summary>
        /// Chooses the filing path and the IsNew flag passed to template and segment loading. Only
        /// New creates the document from its template with no upload; FileSystem and Camera both
        /// upload the supplied stream and are treated the same here.
        /// </summary>
        public enum ImportTypeEnum
        {
            New = 0,
            FileSystem = 1,
            Camera = 2
        }

        /// <summary>
        /// The wizard keeps these four step views so Back can show an earlier step again with its
        /// entries intact. Specifications is rebuilt on each template pick, segments on each Next
        /// from specifications, and confirmation on each Next from segments.
        /// </summary>
        public DocTemplateTemplateSelector TemplateSelectorRef = null;
        public DocumentTemplateSpecs DocumentTemplateSpecsRef = null;
        public DocumentSegments DocumentSegmentsRef = null;
        public DocumentCreateConfirmView DocumentCreateConfirmViewRef = null;

        /// <summary>
        /// Set by LoadCabinetData and read for RepositoryName and Name when building segments,
        /// confirmation labels and multi-file titles.
        /// </summary>
        private global::Cabinet.Portable.Models.CabinetModel CabinetMdl = null;
        /// <summary>
        /// Set by LoadFolderData only after the cabinet fetch has finished, with CabinetInfo
        /// pointing at CabinetMdl; its DefaultIndex feeds the segment and confirmation steps.
        /// </summary>
        private global::Cabinet.Portable.Models.FolderModel FolderMdl = null;

        public ImportTypeEnum ImportType { get; set; }
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public int CurrentlyOnTabID { get; set; }
        public string DocumentFileExtension { get; set; }
        /// <summary>
        /// The stream uploaded by the single-file path; CreateFileContent rewinds it to position 0
        /// when it can seek, so a stream read earlier still uploads from its start.
        /// </summary>
        public System.IO.Stream TheFile;
        /// <summary>
        /// When not blank, the confirmation view shows its delete-from-tray toggle, and a
        /// successful single upload may delete this path.
        /// </summary>
        public string TrayFilePath { get; set; }
        /// <summary>
        /// Passed to the segment step's SetTemplate; the multi-file path uses each asset's own file
        /// name instead.
        /// </summary>
        public string FileName { get; set; }
        
        /// <summary>
        /// Created fresh for each multi-file run; tapping the overlay cancels it, which cancels the
        /// upload, keyword and fetch calls that take its token.
        /// </summary>
        private CancellationTokenSource CancelTokenSrc = null;

        public bool CancelsTouchesInView = true;
        
        // list of assets
        public List<string> MultiFileListAssets = null;

        /// <summary>
        /// Starts on the template selector with Next hidden. Only the TemplateSelected subscription
        /// can move the wizard forward, because Next has no branch for the selector step.
        /// </summary>
        public TemplateMainPage()
		{
			InitializeComponent ();

            this.TheFile = null;
            this.TrayFilePath = "";   // place holder, this is set from class initating this class
            this.btnNext.IsVisible = false;

            this.TemplateSelectorRef = new DocTemplateTemplateSelector();
            this.TemplateSelectorRef.TemplateSelected += TemplateSelectorRef_TemplateSelected;

            this.lblLocation.Text = "Pick Template";
            this.frmMain.Content = TemplateSelectorRef;
		}

        /// <summary>
        /// On the first step the hardware back button keeps its default behaviour. On later steps
        /// it runs one Back step and returns true, so the page itself is not dismissed. Any
        /// exception falls back to the default behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                if (this.frmMain.Content.GetType() == typeof(DocTemplateTemplateSelector))
                    return base.OnBackButtonPressed();
                else
                {
                    btnBack_Clicked(this.btnBack, new EventArgs());
                    return true;
                }
            }
            catch (Exception ex)
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Shows the new specifications view at once under the loading overlay, then waits for its
        /// items and for both model loads. The finally block clears the overlay on both success and
        /// failure. Picking again after going Back replaces the earlier specifications view.
        /// </summary>
        private async void TemplateSelectorRef_TemplateSelected(ViewModels.DocumentTemplateViewModel TemplateVM)
        {
            try
            {
                this.ViewTapOut.TapOutMessage = "Loading...";
                this.ViewTapOut.IsVisible = true;

                // set next control
                this.DocumentTemplateSpecsRef = new DocumentTemplateSpecs(this.CabinetID, this.FolderID, this.CurrentlyOnTabID, TemplateVM);
                this.frmMain.Content = this.DocumentTemplateSpecsRef;

                this.btnNext.IsVisible = true;
                this.lblLocation.Text = "Specifications";
                this.btnBack.Text = "Back";

                // LoadCabinetData and LoadFolderData run alongside the specification loads and are
                // awaited with them, so CabinetMdl and FolderMdl are set before Next can be tapped.
                // A failed load is swallowed inside those methods and leaves the field null.
                Task CabinetLoaded = this.LoadCabinetData();
                // LoadFolderData waits for the cabinet fetch before it copies CabinetMdl into the
                // folder model, whose DefaultIndex is read from it.
                Task FolderLoaded = this.LoadFolderData(CabinetLoaded);
                // LoadAllItems is the only awaited call here that can throw into the catch; the
                // two model loads swallow their own errors.
                await this.DocumentTemplateSpecsRef.LoadAllItems();
                await Task.WhenAll(CabinetLoaded, FolderLoaded);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }

        /// <summary>
        /// Handlers are added on every appearance and removed in OnDisappearing, so they stay
        /// paired while the modal is shown and hidden. Templates are fetched only while
        /// AreTemplatesLoaded is false, so reappearing does not reload the selector.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                this.ViewTapOut.AddHandlers();
                this.TemplateSelectorRef.AddHandlers();
                if (!this.TemplateSelectorRef.AreTemplatesLoaded)
                {
                    this.ViewTapOut.TapOutMessage = "Loading Templates...";
                    this.ViewTapOut.IsVisible = true;

                    // IsNew is true only for ImportType New; the selector receives it along with
                    // the cabinet and file extension.
                    bool IsNew = false;
                    if (this.ImportType == ImportTypeEnum.New)
                        IsNew = true;

                    await this.TemplateSelectorRef.LoadTemplates(IsNew, this.CabinetID, this.DocumentFileExtension);
                }
            }
            catch (Exception ex)
            {
                // The overlay is hidden before the alert so the message is not shown behind it;
                // finally hides it again on every path.
                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }
        /// <summary>
        /// Removes the handlers added in OnAppearing; the null checks let this run even when a
        /// reference was never set.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (this.ViewTapOut != null)
                this.ViewTapOut.RemoveHandlers();
            if (this.TemplateSelectorRef != null)
                this.TemplateSelectorRef.RemoveHandlers();

            base.OnDisappearing();
        }

        /// <summary>
        /// Steps back one view by matching the current view's type. On the selector step the modal
        /// is closed. On later steps the stored earlier view is shown again, for example Back from
        /// segments restores the same specifications view with its choices. Labels and Next are
        /// reset to match that step.
        /// </summary>
        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (this.frmMain.Content.GetType() == typeof(DocTemplateTemplateSelector))
                {
                    await this.Navigation.PopModalAsync(true);
                }
                else if (this.frmMain.Content.GetType() == typeof(DocumentTemplateSpecs))
                {
                    // Back reads Cancel on the first step because pressing it there closes the
                    // modal.
                    this.btnBack.Text = "Cancel";
                    this.btnNext.Text = "Next";
                    this.btnNext.IsVisible = false;
                    this.lblLocation.Text = "Pick Template";
                    this.frmMain.Content = this.TemplateSelectorRef;
                }
                else if (this.frmMain.Content.GetType() == typeof(DocumentSegments))
                {
                    this.btnBack.Text = "Back";
                    this.btnNext.Text = "Next";
                    this.btnNext.IsVisible = false;
                    this.lblLocation.Text = "Specifications";
                    this.frmMain.Content = this.DocumentTemplateSpecsRef;
                    this.btnNext.IsVisible = true;
                }
                else if (this.frmMain.Content.GetType() == typeof(DocumentCreateConfirmView))
                {
                    this.btnBack.Text = "Back";
                    this.btnNext.Text = "Next";
                    this.btnNext.IsVisible = false;
                    this.lblLocation.Text = "Title";
                    this.frmMain.Content = this.DocumentSegmentsRef;
                    this.btnNext.IsVisible = true;
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Next is disabled while a step runs and re-enabled in the outer finally, which also runs
        /// after the early returns of the multi-file branches. Inner catches rethrow, so every step
        /// error ends in one alert after the inner finally has hidden the overlay.
        /// </summary>
        private async void btnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                this.btnNext.IsEnabled = false;

                // Specifications step: goes on to segments, or files all assets at once when a
                // multi-file list is set.
                if (this.frmMain.Content.GetType() == typeof(DocumentTemplateSpecs))
                {
                    // check if it was multiple
                    try
                    {
                        // A multi-file list skips the segment and confirmation steps entirely;
                        // each file's title is then built without the UI.
                        if (this.MultiFileListAssets != null)
                        {
                            // begin the multi process
                            await FileTheDocument_ImportMultiple();

                            return;
                        }
                    
                        // goto next page
                        this.ViewTapOut.IsVisible = true;
                        this.ViewTapOut.TapOutMessage = "Loading Segments...";
                        this.btnNext.Text = "Next";
                        this.btnNext.IsVisible = true;
                        this.lblLocation.Text = "Title";
                        // A fresh segments view each time means going back and changing the
                        // specifications is reflected when Next is pressed again.
                        this.DocumentSegmentsRef = new DocumentSegments();
                        this.frmMain.Content = this.DocumentSegmentsRef;

                        bool IsNew = false;
                        if (this.ImportType == ImportTypeEnum.New)
                            IsNew = true;

                        // The segment step needs the template, the specification choices and the
                        // loaded cabinet and folder models, so those loads must have finished;
                        // TemplateSelectorRef_TemplateSelected awaits them before hiding the
                        // overlay.
                        await this.DocumentSegmentsRef.SetTemplate(
                           this.DocumentTemplateSpecsRef.GetTemplateVM,
                           this.DocumentTemplateSpecsRef.DocumentSegmentsMdl,
                           this.CabinetID,
                           this.FolderID,
                           this.DocumentTemplateSpecsRef.TabID,
                           this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                           this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerType,
                           this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateExtensionName,
                           this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateManagerName,
                           this.DocumentTemplateSpecsRef.SecurityName,
                           this.DocumentTemplateSpecsRef.RetentionName,
                           CabinetMdl.RepositoryName,
                           CabinetMdl.Name,
                           FolderMdl.DefaultIndex,
                           this.FileName, null, 
                           IsNew);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        this.ViewTapOut.IsVisible = false;
                    }

                }
                else if (this.frmMain.Content.GetType() == typeof(DocumentSegments))
                {
                    try
                    {
                        // Segments step: goes on to confirmation only when every required segment
                        // has a value; otherwise an alert is shown and the step stays put.
                        if (this.DocumentSegmentsRef.HaveRequiredFieldsBeenSatisfied())
                        {
                            this.ViewTapOut.IsVisible = true;
                            this.ViewTapOut.TapOutMessage = "Loading ...";

                            this.DocumentCreateConfirmViewRef = new DocumentCreateConfirmView();
                            // The delete-from-tray toggle appears only for documents that came
                            // from the tray.
                            if (!String.IsNullOrWhiteSpace(this.TrayFilePath))
                                this.DocumentCreateConfirmViewRef.SetTrayDeleteVisible(true);
                            this.frmMain.Content = this.DocumentCreateConfirmViewRef;
                            // The confirmation title starts as the title built from the segments;
                            // the filing methods read Title back from this view and stop when it
                            // is blank.
                            this.DocumentCreateConfirmViewRef.Title = this.DocumentSegmentsRef.BuildDocumentTitle();
                            // CabinetMdl and FolderMdl are dereferenced here and in SetTemplate.
                            // If their loads failed, this throws a NullReferenceException, which
                            // the outer catch shows as an alert.
                            this.DocumentCreateConfirmViewRef.SetDestinationLabels(CabinetMdl.RepositoryName, CabinetMdl.Name, FolderMdl.DefaultIndex, this.DocumentTemplateSpecsRef.TabName, this.DocumentTemplateSpecsRef.SecurityName, this.DocumentTemplateSpecsRef.RetentionName);

                            // Relabelled File because the next press on the confirmation step
                            // files the document.
                            this.btnNext.Text = "File";
                            this.btnNext.IsVisible = true;
                            this.lblLocation.Text = "Confirm";
                        }
                        else
                            await this.DisplayAlert(App.NameOfApp, "There is one or more required segments missing a value.", "Ok");
                       }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        this.ViewTapOut.IsVisible = false;
                    }

                }
                else if (this.frmMain.Content.GetType() == typeof(DocumentCreateConfirmView))
                {
                    try
                    {
                        this.ViewTapOut.IsVisible = true;

                        // check is it was multiple
                        if (this.MultiFileListAssets != null)
                        {
                            // begin the multi process
                            await FileTheDocument_ImportMultiple();

                            return;
                        }

                        this.ViewTapOut.IsVisible = true;
                        // New creates the document from its template; FileSystem and Camera upload
                        // TheFile.
                        if (this.ImportType == ImportTypeEnum.New)
                            await FileTheDocument_New();
                        else
                            await FileTheDocument_ImportSingle();
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        this.ViewTapOut.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.btnNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// Files each asset in order: opens its stream, builds a title, posts the file, reads the
        /// new ID, sets keywords and fetches the document model. After the loop it alerts, closes
        /// the modal and reports the collected models. An exception, including cancellation from an
        /// overlay tap, stops the loop at that file and shows the NOT Filed alert. Documents
        /// already filed are left in place, and the DocumentsAdded event is not fired for them.
        /// </summary>
        public async Task FileTheDocument_ImportMultiple()
        {
            try
            {
                this.CancelTokenSrc = new CancellationTokenSource();
                // Tapping the overlay cancels the token shared by every request in this run.
                this.ViewTapOut.TapOutRequested += delegate { this.CancelTokenSrc.Cancel(); };

                // our FOR iterator
                int OnFileIndexNumber = 0;

                // we need to collect the documents we filed, incase our listener is listening for them
                List<global::Cabinet.Portable.Models.Document.DocumentModel> ListOfFiledDocuments = new List<global::Cabinet.Portable.Models.Document.DocumentModel>();

                // loop thru
                foreach (string OnFile in this.MultiFileListAssets)
                {
                    // set message
                    this.ViewTapOut.TapOutMessage = $"On file {OnFileIndexNumber+1} of {this.MultiFileListAssets.Count.ToString()}{Environment.NewLine} Uploading 0%";
                    this.ViewTapOut.IsVisible = true;

                    // create the file stream var
                    using System.IO.Stream tmpFileAsStream = DependencyService.Get<Common.IDirectoryIO>().GetFileFromAsset(this.MultiFileListAssets[OnFileIndexNumber]);
                    string tmpFileName = DependencyService.Get<Common.IDirectoryIO>().GetFileNameFromAsset(this.MultiFileListAssets[OnFileIndexNumber]);
                    // file the document
                    int NewDocumentID = 0;

                    // get new template sergment
                    this.DocumentSegmentsRef = new DocumentSegments();
                    string DocTitle = await this.DocumentSegmentsRef.GetDocTitleForNonUI(
                       this.DocumentTemplateSpecsRef.GetTemplateVM,
                       this.DocumentTemplateSpecsRef.DocumentSegmentsMdl,
                       this.CabinetID,
                       this.FolderID,
                       this.DocumentTemplateSpecsRef.TabID,
                       this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                       this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerType,
                       this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateExtensionName,
                       this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateManagerName,
                       this.DocumentTemplateSpecsRef.SecurityName,
                       this.DocumentTemplateSpecsRef.RetentionName,
                       CabinetMdl.RepositoryName,
                       CabinetMdl.Name,
                       FolderMdl.DefaultIndex,
                       tmpFileName);

                    // check if it is blank
                    if (String.IsNullOrWhiteSpace(DocTitle))
                        DocTitle = tmpFileName;

                    // Thirteen placeholders, {0} to {12}, filled in order by String.Format below;
                    // ParentID ({8}) is always 0 here.
                    StringBuilder SB = new StringBuilder();
                    SB.Append("{0}/transfer/FileTransfer.aspx");
                    SB.Append("?Action={1}");
                    SB.Append("&Token={2}");
                    SB.Append("&CabinetID={3}");
                    SB.Append("&FolderID={4}");
                    SB.Append("&Title={5}");
                    SB.Append("&ManagerID={6}");
                    SB.Append("&ExtensionID={7}");
                    SB.Append("&ParentID={8}");
                    SB.Append("&TabID={9}");
                    SB.Append("&SecurityID={10}");
                    SB.Append("&TemplateID={11}");
                    SB.Append("&RetentionID={12}");

                    // Only the token and the title are escaped, since they can hold reserved
                    // characters; for example the title "Q1 Report" becomes "Q1%20Report". The
                    // numeric IDs are inserted as they are.
                    Uri PostUri = new Uri(String.Format(SB.ToString(), App.ServerURL,
                        "createdocument",
                        System.Uri.EscapeDataString(App.Token),
                        this.CabinetID,
                        this.FolderID,
                        System.Uri.EscapeDataString(DocTitle),
                        this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                        this.DocumentTemplateSpecsRef.GetTemplateVM.ExtensionID,
                        0,
                        this.DocumentTemplateSpecsRef.TabID,
                        this.DocumentTemplateSpecsRef.SecurityID,
                        this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateID,
                        this.DocumentTemplateSpecsRef.RetentionID
                        ));

                    // Wrapping HttpClientHandler in ProgressMessageHandler is what makes
                    // HttpSendProgress report upload percentages for this request.
                    System.Net.Http.Handlers.ProgressMessageHandler OurProMsg = new System.Net.Http.Handlers.ProgressMessageHandler(new HttpClientHandler());
                    HttpClient client = new HttpClient(OurProMsg);
                    HttpRequestMessage request = new HttpRequestMessage();
                    request.Method = HttpMethod.Post;
                    request.RequestUri = PostUri;
                    // The content's file name is the title trimmed with all spaces removed, so "
                    // Q1 Report " is sent as "Q1Report".
                    request.Content = CreateFileContent(tmpFileAsStream, DocTitle.Trim().Replace(" ", ""), "application/octet-stream");

                    // plug into the progress; we'll ues this to update the UI
                    OurProMsg.HttpSendProgress += (sender, e) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                this.ViewTapOut.TapOutMessage = $"On file {OnFileIndexNumber + 1} of {this.MultiFileListAssets.Count.ToString()}{Environment.NewLine} Uploading {e.ProgressPercentage.ToString()}%";
                            }
                            catch (Exception ex)
                            {

                            }
                        });
                    };

                    HttpResponseMessage response = await client.SendAsync(request, this.CancelTokenSrc.Token);
                    string JsonStr = await response.Content.ReadAsStringAsync();


                    // CheckResponseForError returning false counts as success, and the new ID is
                    // read from the first DocumentID response header. On an error response
                    // NewDocumentID stays 0, so this file is skipped and the loop moves on to the
                    // next one.
                    if (!global::Cabinet.Portable.clsCabinetCommon.CheckResponseForError(response, JsonStr))
                        NewDocumentID = Convert.ToInt32(response.Headers.GetValues("DocumentID").ToArray()[0]);

                    // if we were filed OK, then file the keywords
                    if (NewDocumentID > 0)
                    {
                        global::Cabinet.Portable.clsDocument pclD = new global::Cabinet.Portable.clsDocument();

                        // sometimes if NOT either HTML keywords, this routine returns the list null, so we cant set twice
                        if (this.DocumentCreateConfirmViewRef != null)
                        {
                            List<global::Cabinet.Portable.Models.Document.DocumentKeywordModel> ListDocKeywords = this.DocumentCreateConfirmViewRef.GetDocumentKeywords;
                            if (ListDocKeywords.Count > 0)
                                await pclD.SetDocumentKeywordsAsync(
                                    App.ServerURL,
                                    App.Token,
                                    this.CancelTokenSrc.Token,
                                    this.CabinetID,
                                    NewDocumentID,
                                    ListDocKeywords);
                        }

                        // refresh our assest
                        global::Cabinet.Portable.Models.Document.DocumentModel RecentlyFiledDocModel = await pclD.GetDocumentAsync(
                            App.ServerURL,
                            App.Token,
                            this.CancelTokenSrc.Token,
                            this.CabinetID,
                            NewDocumentID);

                        ListOfFiledDocuments.Add(RecentlyFiledDocModel);
                    }

                    // Advanced only after the file's work finishes, so the progress handler still
                    // shows this file's number.
                    OnFileIndexNumber = OnFileIndexNumber + 1;

                }

                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, "Document(s) Filed", "Ok");

                // close the modal
                await this.Navigation.PopModalAsync();

                // let the listener know; the main forte of this is to MULT export file import, as it allows another class 
                // - though this helps to also update the main browsing page too if somehow a new doc was filed that way
                if (ListOfFiledDocuments.Count>0)
                    Common.GlobalEvents.FireDocumentsAddedEvent(ListOfFiledDocuments);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, "Document(s) NOT Filed. Error: " + ex.Message + ".", "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }

        /// <summary>
        /// Creates the document from the selected template on the server, so no file stream is
        /// involved. It then sets any keywords, fetches the document, raises DocumentAdded, alerts
        /// and closes the modal. A blank title throws before any server call, and every failure
        /// leaves the modal open with an alert.
        /// </summary>
        private async Task FileTheDocument_New()
        {
            try
            {
                this.ViewTapOut.TapOutMessage = "Please wait...";
                this.ViewTapOut.IsVisible = true;

                if (String.IsNullOrWhiteSpace(this.DocumentCreateConfirmViewRef.Title))
                    throw new Exception("The document title cannot be blank.");

                // The template-creation call is given 0 for its versions count.
                Int32 DocumentVersions = 0;

                global::Cabinet.Portable.clsDocument PCLDoc = new global::Cabinet.Portable.clsDocument();

                int NewDocumentID = await PCLDoc.CreateDocumentFromTemplateAsync(
                    App.ServerURL,
                    App.Token,
                    default(CancellationToken),
                    this.CabinetID,
                    this.FolderID,
                    this.DocumentCreateConfirmViewRef.Title,
                    String.Empty,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ExtensionID,
                    this.DocumentTemplateSpecsRef.TabID,
                    this.DocumentTemplateSpecsRef.SecurityID,
                    DocumentVersions,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateID,
                    this.DocumentTemplateSpecsRef.RetentionID);

                // The keywords typed on the confirm step are stored as the upload paths store them.
                List<global::Cabinet.Portable.Models.Document.DocumentKeywordModel> ListDocKeywords = this.DocumentCreateConfirmViewRef.GetDocumentKeywords;
                if (ListDocKeywords.Count > 0)
                    await PCLDoc.SetDocumentKeywordsAsync(App.ServerURL, App.Token, default(CancellationToken), this.CabinetID, NewDocumentID, ListDocKeywords);

                global::Cabinet.Portable.Models.Document.DocumentModel RecentlyFiledDocModel = await PCLDoc.GetDocumentAsync(
                    App.ServerURL,
                    App.Token,
                    default(CancellationToken),
                    this.CabinetID,
                    NewDocumentID);

                // inform our listener
                Common.GlobalEvents.FireDocumentAddedEvent(CabinetID, this.FolderID, NewDocumentID);

                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, "Document Filed", "Ok");

                // close the modal
                await this.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, "Document Not Filed: Error " + ex.Message, "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }

        void myclallback(Int64 bytes, Int64 totalBytes, Int64 totalBytesExpected)
        {
        }

        /// <summary>
        /// Wraps the stream as the request body, with a form-data Content-Disposition naming it
        /// "files" and the quoted file name, plus the given content type. A seekable stream is
        /// rewound first so it uploads from the start; a non-seekable one is sent from its current
        /// position.
        /// </summary>
        private System.Net.Http.StreamContent CreateFileContent(System.IO.Stream stream, string fileName, string contentType)
        {
            if (stream.CanSeek)
                stream.Position = 0;

            var fileContent = new System.Net.Http.StreamContent(stream)
            {
                Headers =
                            {
                                ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data")
                                {
                                    Name = "\"files\"",
                                    FileName = "\"" + fileName + "\""
                                },
                                ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType)
                            }
            };
            // The StreamContent becomes the request content directly; it is not wrapped in a
            // multipart container.
            return fileContent;
        }

        /// <summary>
        /// Uploads TheFile to the same transfer endpoint as the multi-file path, but the title
        /// comes from the confirmation view and no cancellation token is passed. On success it sets
        /// keywords, may delete the tray file, raises DocumentAdded and closes the modal. If the
        /// response is an error, the ID stays 0, the NOT Filed alert is shown and the modal stays
        /// open, so the user can press File again.
        /// </summary>
        public async Task FileTheDocument_ImportSingle()
        {
            try
            {
                // Checked before the overlay appears, so a blank title goes straight to the NOT
                // Filed alert.
                if (String.IsNullOrWhiteSpace(this.DocumentCreateConfirmViewRef.Title))
                    throw new Exception("The document title cannot be blank.");

                this.ViewTapOut.TapOutMessage = "Uploading 0%";
                this.ViewTapOut.IsVisible = true;

                int NewDocumentID = 0;

                // build the url
                StringBuilder SB = new StringBuilder();
                SB.Append("{0}/transfer/FileTransfer.aspx");
                SB.Append("?Action={1}");
                SB.Append("&Token={2}");
                SB.Append("&CabinetID={3}");
                SB.Append("&FolderID={4}");
                SB.Append("&Title={5}");
                SB.Append("&ManagerID={6}");
                SB.Append("&ExtensionID={7}");
                SB.Append("&ParentID={8}");
                SB.Append("&TabID={9}");
                SB.Append("&SecurityID={10}");
                SB.Append("&TemplateID={11}");
                SB.Append("&RetentionID={12}");

                // Same layout as the multi-file URL: only the token and title are escaped, and
                // ParentID is always 0.
                Uri PostUri = new Uri(String.Format(SB.ToString(), App.ServerURL,
                    "createdocument",
                    System.Uri.EscapeDataString(App.Token),
                    this.CabinetID,
                    this.FolderID,
                    System.Uri.EscapeDataString(this.DocumentCreateConfirmViewRef.Title),
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ExtensionID,
                    0,
                    this.DocumentTemplateSpecsRef.TabID,
                    this.DocumentTemplateSpecsRef.SecurityID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateID,
                    this.DocumentTemplateSpecsRef.RetentionID
                    ));

                System.Net.Http.Handlers.ProgressMessageHandler OurProMsg = new System.Net.Http.Handlers.ProgressMessageHandler(new HttpClientHandler());
                HttpClient client = new HttpClient(OurProMsg);
                HttpRequestMessage request = new HttpRequestMessage();
                request.Method = HttpMethod.Post;
                request.RequestUri = PostUri;
                // The part's file name is the confirmation title trimmed with its spaces removed.
                request.Content = CreateFileContent(this.TheFile, this.DocumentCreateConfirmViewRef.Title.Trim().Replace(" ", ""), "application/octet-stream");

                // plug into the progress; we'll ues this to update the UI
                OurProMsg.HttpSendProgress += (sender, e) =>
                {
                    // Marshals each progress update onto the main thread; any error while setting
                    // the message is ignored.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            this.ViewTapOut.TapOutMessage = "Uploading " + e.ProgressPercentage.ToString() + "%";
                        }
                        catch (Exception ex)
                        {

                        }
                    });
                };

                HttpResponseMessage response = await client.SendAsync(request);
                string JsonStr = await response.Content.ReadAsStringAsync();


                // check if its good
                if (!global::Cabinet.Portable.clsCabinetCommon.CheckResponseForError(response, JsonStr))
                {
                    // lets get headers so we can construct the object here to save having to parse anymore with JSON than its worth right now
                    NewDocumentID = Convert.ToInt32(response.Headers.GetValues("DocumentID").ToArray()[0]);
                }

                // if we were filed OK, then file the keywords
                if (NewDocumentID > 0)
                {
                    // to make sure we create its keywords if user decides to update keywords
                    // at this part as well

                    List<global::Cabinet.Portable.Models.Document.DocumentKeywordModel> ListDocKeywords = this.DocumentCreateConfirmViewRef.GetDocumentKeywords;
                    // Keywords entered on the confirmation step are applied only when there is at
                    // least one.
                    if (ListDocKeywords.Count > 0)
                        await new global::Cabinet.Portable.clsDocument().SetDocumentKeywordsAsync(
                            App.ServerURL,
                            App.Token,
                            default(CancellationToken),
                            this.CabinetID,
                            NewDocumentID,
                            ListDocKeywords);
                    // try to remove from tray if it exists
                    try
                    {
                        // The tray file is deleted only when the document came from the tray and
                        // the user left the delete toggle on. The tray event fires only when
                        // DeleteFile returns true. Any error here is ignored so a filed document
                        // is still reported as filed.
                        if (!String.IsNullOrWhiteSpace(this.TrayFilePath))
                        {
                            if (this.DocumentCreateConfirmViewRef.IsDeleteFromTrayToggled)
                            {
                                if (DependencyService.Get<Common.IDirectoryIO>().DeleteFile(this.TrayFilePath))
                                {
                                    // signal other listening screens to update themselfs because the Doc. Tray has changed
                                    Common.GlobalEvents.FireDocTrayItemAddedEvent();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    // inform our listener
                    Common.GlobalEvents.FireDocumentAddedEvent(CabinetID, this.FolderID, NewDocumentID);

                    // yay
                    this.ViewTapOut.IsVisible = false;
                    await this.DisplayAlert(App.NameOfApp, "Document Filed", "Ok");

                    // close the modal
                    await this.Navigation.PopModalAsync();
                }
                else
                {
                    await this.DisplayAlert(App.NameOfApp, "Document NOT Filed", "Ok");
                }
            }
            catch (Exception ex)
            {
                await this.DisplayAlert(App.NameOfApp, "Document NOT Filed. Error: " + ex.Message + ".", "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }

        /// <summary>
        /// Files TheFile through AddDocumentAsync instead of building the HTTP request here, then
        /// applies keywords, raises DocumentAdded and closes the modal when the returned ID is
        /// positive. A non-positive ID or any exception leaves the modal open with an alert.
        /// </summary>
        private async Task FileTheDocument_Import()
        {
            try
            {
                this.ViewTapOut.TapOutMessage = "Please wait...";
                this.ViewTapOut.IsVisible = true;

                if (String.IsNullOrWhiteSpace(this.DocumentCreateConfirmViewRef.Title))
                    throw new Exception("The document title cannot be blank.");

                int NewDocumentID = await new global::Cabinet.Portable.clsDocument().AddDocumentAsync(
                    App.ServerURL,
                    App.Token,
                    default(CancellationToken),
                    this.CabinetID,
                    this.FolderID,
                    this.DocumentTemplateSpecsRef.TabID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ExtensionID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.ManagerID,
                    0,
                    this.DocumentTemplateSpecsRef.SecurityID,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateID,
                    this.DocumentTemplateSpecsRef.RetentionID,
                    this.DocumentCreateConfirmViewRef.Title,
                    this.DocumentTemplateSpecsRef.GetTemplateVM.TemplateExtensionName,
                    this.TheFile);

                // if we were filed OK, then file the keywords
                if (NewDocumentID > 0)
                {
                    // Same keyword rule as the other paths: the keyword call is skipped when the
                    // list is empty.
                    List<global::Cabinet.Portable.Models.Document.DocumentKeywordModel> ListDocKeywords = this.DocumentCreateConfirmViewRef.GetDocumentKeywords;
                    if (ListDocKeywords.Count > 0)
                        await new global::Cabinet.Portable.clsDocument().SetDocumentKeywordsAsync(
                            App.ServerURL,
                            App.Token,
                            default(CancellationToken),
                            this.CabinetID,
                            NewDocumentID,
                            ListDocKeywords);

                    // inform our listener
                    Common.GlobalEvents.FireDocumentAddedEvent(CabinetID, this.FolderID, NewDocumentID);

                    // yay
                    this.ViewTapOut.IsVisible = false;
                    await this.DisplayAlert(App.NameOfApp, "Document Filed", "Ok");

                    // close the modal
                    await this.Navigation.PopModalAsync();
                }
                else
                {
                    this.ViewTapOut.IsVisible = false;
                    await this.DisplayAlert(App.NameOfApp, "Document NOT Filed", "Ok");
                }
            }
            catch (Exception ex)
            {
                this.ViewTapOut.IsVisible = false;
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.ViewTapOut.IsVisible = false;
            }

        }

        /// <summary>
        /// Callers await the returned task but never see its exceptions. Every error is
        /// swallowed, and CabinetMdl keeps its previous value.
        /// </summary>
        private async Task LoadCabinetData()
        {
            // Uses default(CancellationToken), so this load cannot be cancelled from the page.
            try
            {
                this.CabinetMdl = await new global::Cabinet.Portable.clsCabinet().GetCabinetAsync(App.ServerURL, App.Token, default(CancellationToken), this.CabinetID);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// The folder fetch starts at once, alongside the cabinet fetch, and waits for
        /// CabinetLoaded only after it returns, so the two requests overlap. FolderMdl is replaced
        /// only after both have finished, so CabinetInfo gets the newly loaded cabinet. If the
        /// folder fetch throws, FolderMdl keeps its previous value.
        /// </summary>
        private async Task LoadFolderData(Task CabinetLoaded)
        {
            try
            {
                global::Cabinet.Portable.Models.FolderModel NewFolderModel = await new global::Cabinet.Portable.clsFolder().GetFolderAsync(App.ServerURL, App.Token, default(CancellationToken),   this.CabinetID, this.FolderID);

                // CabinetLoaded comes from LoadCabinetData, which catches its own errors, so
                // awaiting it here does not throw for a failed cabinet load; CabinetMdl may still
                // be null.
                await CabinetLoaded;
                this.FolderMdl = NewFolderModel;
                this.FolderMdl.CabinetInfo = this.CabinetMdl;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
