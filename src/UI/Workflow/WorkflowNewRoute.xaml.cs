/*
 * Shows a modal page that routes folders or documents to a workflow destination. The items are
 * queued with AddFolder or AddDocument before the page is shown. The user picks either a user or
 * group from the server's send-to list, or a workflow rule. The pick lands in SelectedSendToMdl or
 * SelectedRuleMdl, and btnRoute_Clicked uses that to choose manual or rule routing. For a rule,
 * the server describes its first step in PreProcRuleInfo, which drives the prompt controls; a step
 * that points at another rule switches to that rule and reloads the prompt instead of routing.
 * Each server call gets a fresh token that the tap-out overlay can cancel, and a finished route
 * updates item status, fires the global routed event and closes the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLio.SharedUI;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Workflow;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using static Cabinet.Portable.Models.Workflow.Enumerations;

namespace IxbeLio.UI.Workflow
{
    public partial class WorkflowNewRoute : ContentPage
    {
        /// <summary>
        /// Decides which queued list the page reads and which item kind string, "folder" or
        /// "document", is sent to the server.
        /// </summary>
        public enum RouteItemTypeEnum
        { 
            Folder,
            Document
        }
        
        /// <summary>
        /// Stays null until the first AddDocument call. Manual routing sends every entry, but rule
        /// routing accepts exactly one.
        /// </summary>
        List<DocumentViewModel> Documents2Route;
        List<FolderViewModel> Folders2Route;
        /// <summary>
        /// Holds only the source created by the most recent GetCancellationToken read, so the
        /// tap-out can cancel just the latest server call.
        /// </summary>
        CancellationTokenSource CancelTokenSource;
        /// <summary>
        /// Fetched from the server the first time the rule picker opens and reused after that.
        /// SelectRule looks up sub-rules here.
        /// </summary>
        List<WorkflowRuleModel> RuleList;
        /// <summary>
        /// Set by the manual picker. ClearSelection resets it together with SelectedRuleMdl, so
        /// opening either picker discards the earlier choice.
        /// </summary>
        WorkflowSendToViewModel SelectedSendToMdl;
        /// <summary>
        /// Set by the rule picker and replaced by SelectRule when a step redirects to another rule.
        /// btnRoute_Clicked checks it before SelectedSendToMdl.
        /// </summary>
        WorkflowRuleModel SelectedRuleMdl;
        /// <summary>
        /// Prompt data for SelectedRuleMdl's first step. It is null after a failed load, which
        /// keeps Route disabled.
        /// </summary>
        PreProcessRouteRuleModel PreProcRuleInfo;

        /// <summary>
        /// The item kind is fixed here. Items must be added before the page appears, because
        /// OnAppearing reads the lists to build the header.
        /// </summary>
        public WorkflowNewRoute(RouteItemTypeEnum RouteItemType)
        {
            InitializeComponent();
            this.RouteItemType = RouteItemType;

        }

        RouteItemTypeEnum RouteItemType { get; set; }

      

        /// <summary>
        /// Only the first queued item is described. For example, a folder with a blank
        /// DefaultFolderName is labelled "Folder Name: " plus its DefaultIndex.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (RouteItemType == RouteItemTypeEnum.Folder)
            {
                if (Folders2Route == null || Folders2Route.Count == 0)
                {
                    lblMain.Text = "No folders to route";
                    return;
                }
                if (!string.IsNullOrWhiteSpace(Folders2Route[0].DefaultFolderName))
                {
                    lblMain.Text = $"Folder Name: {Folders2Route[0].DefaultFolderName}";
                    return;
                }
                lblMain.Text = $"Folder Name: {Folders2Route[0].DefaultIndex}";

            }
            else if (RouteItemType == RouteItemTypeEnum.Document)
            { 
                if (Documents2Route == null || Documents2Route.Count == 0)
                {
                    lblMain.Text = "No docs to route";
                    return;
                }

                lblMain.Text = $"Title: {Documents2Route[0].Title}";
            }
            else
            {
                lblMain.Text = "No folders or documetns to route";
            }
        }

        
        /// <summary>
        /// Creates the list on first use and skips an item the list's Contains check already finds,
        /// so adding the same view model twice queues it once.
        /// </summary>
        public void AddDocument(DocumentViewModel DocumentViewMdl)
        {
            if (Documents2Route == null)
            {
                Documents2Route = new List<DocumentViewModel>();

            }
            if (!Documents2Route.Contains(DocumentViewMdl))
            { 
                Documents2Route.Add(DocumentViewMdl);
            }
        }


        /// <summary>
        /// Creates the list on first use and skips an item the list's Contains check already finds,
        /// the same as AddDocument.
        /// </summary>
        public void AddFolder(FolderViewModel FolderViewMdl)
        {
            if (Folders2Route == null)
            {
                Folders2Route = new List<FolderViewModel>();

            }
            if (!Folders2Route.Contains(FolderViewMdl))
            {
                Folders2Route.Add(FolderViewMdl);
            }
        }

        //---------------------------------------------------------------------------------
        private void ClearSelection()
        {

            //Handle route display label
            lblRuleDisplayLabel.Text = "";

            //Route user text input
            txtRuleUserInput.Text = "";

            //Route picklist
            pkUserPickList.ItemsSource = null;

            // Destination
            lblDestination.Text = "[Destination Not Set]";
         

            //Assigned Route Mdls
            SelectedRuleMdl = null;
            SelectedSendToMdl = null;

            //route button
            btnRoute.IsEnabled = false;

            //Visibility
            txtRuleUserInput.IsVisible = false;
            pkUserPickList.IsVisible = false;


        }

        /// <summary>
        /// Opens the rule picker.
        /// </summary>
        private void btnPickRule_Clicked(object sender, EventArgs e)
        {
            ShowPickDestinationWindow(true);
        }

        /// <summary>
        /// Opens the manual user or group picker.
        /// </summary>
        private void btnPickManual_Clicked(object sender, EventArgs e)
        {
            ShowPickDestinationWindow(false);
        }

        /// <summary>
        /// Shows lblMain's full text in an alert. Any error from the alert is reported in a second
        /// alert.
        /// </summary>
        private async void lblShowFullTitle_Tapped(object sender, EventArgs e)
        {
            try
            { 
                await this.DisplayAlert(App.NameOfApp,lblMain.Text, "Ok");
            }
            catch (Exception ex)
            { 
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Dims the page and shows the loading overlay while data loads, and clears the previous
        /// selection first so an old destination cannot be routed. The finally block restores the
        /// page once the picker has been pushed, or after a cancel or error, not when the picker
        /// closes. A cancel from the overlay ends here with no message.
        /// </summary>
        private async void ShowPickDestinationWindow(bool IsRule)
        {
            try
            {
                //Opacity
                grdMain.Opacity = 0.3;

                //Tapout
                ViewTapOut.TapOutMessage = "Loading";
                ViewTapOut.IsVisible = true;

                //reset selection ui
                ClearSelection();

                ContentPage PopupPage;

                if (!IsRule)
                {
                    PopupPage = new ContentPage();
                    var viewPickToItem = new ToItemSearchView(false);
                    // Detaches the view's handlers before acting on the pick, then sets up a
                    // manual route when an item was selected.
                    viewPickToItem.ToItemSelected += () =>
                    {
                        viewPickToItem.RemoveHandlers();

                        //Set UI for picked item
                        var PickedItem = viewPickToItem.GetSelectedItem();
                        if (PickedItem != null)
                        {
                            SetupPickedManualRoute(PickedItem as WorkflowSendToViewModel);
                        }
                    };

                    //collect data
                    var retJson = await new clsWorkflow().GetSendToListAsync(App.ServerURL, App.Token, GetCancellationToken);
                    // Converts the server result into send-to view models by serializing it and
                    // reading it back as that list type.
                    List<WorkflowSendToViewModel> SendToSourceList = (List<WorkflowSendToViewModel>)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(retJson), typeof(List<WorkflowSendToViewModel>));

                    // Compares names after lowercasing and trimming, so " Originator " and "FILE
                    // TO SAFE" are both left out of the pick list.
                    viewPickToItem.SendToSourceList = SendToSourceList.Where(item => item.UserGroupName.ToLower().Trim() != "file to safe"
                                        && item.UserGroupName.ToLower().Trim() != "originator").ToList();

                    PopupPage.Content = viewPickToItem;

                    //show PopupPage
                    await Navigation.PushModalAsync(PopupPage);
                }
                else
                {
                    PopupPage = new ContentPage();
                    var viewPickToItem = new ToItemSearchView(true);
                    viewPickToItem.ToItemSelected += () =>
                    {
                        //Set UI for picked item
                        var PickedItem = viewPickToItem.GetSelectedItem();
                        if (PickedItem != null)
                        {
                            SetupPickedRuleRoute(PickedItem as WorkflowRuleModel);
                        }
                    };

                    //collect data
                    if (RuleList == null)
                    {
                        // Loaded once per page instance. Later picks reuse the cached list, and
                        // SelectRule depends on it.
                        RuleList = await new clsWorkflow().GetRulesAsync(App.ServerURL, App.Token, GetCancellationToken);
                    }

                    viewPickToItem.RuleSourceList = RuleList;
                    PopupPage.Content = viewPickToItem;

                    await Navigation.PushModalAsync(PopupPage);
                }

            }
            catch (OperationCanceledException)
            { 
                //canceled - don't show error
            }
            catch(Exception ex)
            { 
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                grdMain.Opacity = 1;
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// Every read makes a new source and overwrites CancelTokenSource. Each server call reads
        /// it once, so the overlay cancels whichever call started last.
        /// </summary>
        public CancellationToken GetCancellationToken
        {
            get
            {
                CancelTokenSource = new CancellationTokenSource();
                return CancelTokenSource.Token;
            }
        }


        /// <summary>
        /// Cancels the most recent token. If the pending call observes it, the awaiting method gets
        /// an OperationCanceledException. Any error from Cancel is ignored.
        /// </summary>
        private void ViewTapOut_TapOutRequested()
        {
            try
            {
                if(CancelTokenSource != null)
                    CancelTokenSource.Cancel();
            }
            catch (Exception ex)
            { 
                //no-op
            }
        }

        /// <summary>
        /// Hides the rule prompt area and enables Route at once, because a manual destination needs
        /// no further input.
        /// </summary>
        private void SetupPickedManualRoute(WorkflowSendToViewModel SelectedSendToViewModel)
        {
            SelectedSendToMdl = SelectedSendToViewModel;
            grdRuleInfoAndInput.IsVisible = false;
            lblDestination.Text = $"Manual route to: {SelectedSendToViewModel.UserGroupName}";
           
            //Route button
            btnRoute.IsEnabled = true;
        }

        /// <summary>
        /// Sets the rule first because BuildTheRouteUI reads SelectedRuleMdl.RuleID. The
        /// destination label and Route button change only after the rule prompt has loaded; Route
        /// stays off when the prompt failed to load.
        /// </summary>
        private async void SetupPickedRuleRoute(WorkflowRuleModel SelectedRule)
        {
            SelectedRuleMdl = SelectedRule;
            grdRuleInfoAndInput.IsVisible = true;
            await BuildTheRouteUI();
            lblDestination.Text = $"Route via rule: {SelectedRule.Name}";
            //Route button
            btnRoute.IsEnabled = PreProcRuleInfo != null;

        }

        /// <summary>
        /// Asks the server how the selected rule starts and shows the matching input. Direct and
        /// sub-rule steps show only the label, a pick list step shows the picker, and a user input
        /// step shows the text entry. Errors are shown, the step data is dropped and Route is turned
        /// off; the earlier prompt controls stay as they were.
        /// </summary>
        private async Task BuildTheRouteUI ()
        { 

            try
            {

                PreProcRuleInfo = await new clsWorkflow().PreProcessRouteRuleAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedRuleMdl.RuleID);

                //Text entry
                txtRuleUserInput.IsEnabled = true;
                txtRuleUserInput.IsVisible = false;

                //Route picklist
                pkUserPickList.IsVisible = false;


                // Each step type shows the rule's label. The picker and text entry were hidden
                // just above, so only the control this step needs becomes visible.
                switch (PreProcRuleInfo.StepType)
                { 
                    case WorkflowStepType.Direct:
                    case WorkflowStepType.IsSubRuleToRun:

                        lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
                        break;
                    case WorkflowStepType.UserChoiceFromPickList:

                        lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;

                        // Copies the choice list into user-choice view models through a JSON round
                        // trip. Selecting index 0 when choices exist gives RouteWithRule a valid
                        // SelectedIndex to read.
                        pkUserPickList.ItemsSource = ((List<WorkflowUserChoiceViewModel>)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(PreProcRuleInfo.ChoiceList), typeof(List<WorkflowUserChoiceViewModel>)));
                        if (PreProcRuleInfo.ChoiceList.Count > 0)
                        {
                            pkUserPickList.SelectedIndex = 0;
                        }
                        pkUserPickList.IsVisible = true;
                        break;
                    case WorkflowStepType.UserInput:

                        lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
                        txtRuleUserInput.IsVisible = true;

                        //Is Auto-populated?
                        if(PreProcRuleInfo.ChoiceList[0].IsAutoPopulated == true)
                        {
                            txtRuleUserInput.IsEnabled = false;
                        }
                        else
                        {
                            txtRuleUserInput.IsEnabled = true;
                        }
                        break;

                }
            }
            catch (Exception ex)
            {
                PreProcRuleInfo = null;
                btnRoute.IsEnabled = false;
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }

        }

        /// <summary>
        /// Manual routing from the Route button is always sent as non-private.
        /// </summary>
        private async void RouteManual()
        {
            await RouteToUserGroupNotAsBundle(false);
        }

        private async Task RouteToUserGroupAsBundle(bool IsPrivateRoute, WorkflowSendToModel SelectedSendToItem)
        {


            await Task.Delay(100);

        }

        /// <summary>
        /// Returns the trimmed note, or an empty string when the box is blank. For example, "
        /// hello " gives "hello" and "   " gives "".
        /// </summary>
        private string Notes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(txtNotes.Text))
                {
                    return "";
                }
                return txtNotes.Text.Trim();

            }

            set
            {

                txtNotes.Text = value;
            }
        }

        /// <summary>
        /// Sends the group flag when the destination type is Group. Items are routed one call at a
        /// time, each with its own token, and each success sets the item's status and shows an
        /// alert. The global routed event is raised once, for the first item only, and then the
        /// page closes. An exception stops the loop, so items already routed stay routed and the
        /// page stays open with an error message.
        /// </summary>
        private async Task RouteToUserGroupNotAsBundle(bool IsPrivateRoute)
        {
            try
            { 
                bool IsGroup = false;
                if (SelectedSendToMdl.Type == WorkflowDestinationType.Group)
                {
                    IsGroup = true;
                }

                clsWorkflow busCPCL = new clsWorkflow();
                if (RouteItemType == RouteItemTypeEnum.Folder)
                {
                    foreach (var FolderItemToRoute in Folders2Route)
                    {

                        await busCPCL.RouteViaUserOrGroupAsync(App.ServerURL, App.Token, GetCancellationToken, FolderItemToRoute.CabinetID, FolderItemToRoute.FolderID, "folder", SelectedSendToMdl.ID, IsGroup, Notes, IsPrivateRoute);
                        if (IsPrivateRoute == true)
                        {
                            FolderItemToRoute.StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Private;
                        }
                        else
                        {
                            FolderItemToRoute.StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Public;
                        }
                        await this.DisplayAlert(App.NameOfApp, "Folder was routed.", "Ok");
                    }
                    IxbeLio.Common.GlobalEvents.FireWorkflowNewItemRoutedEvent(Folders2Route[0].CabinetID, Folders2Route[0].FolderID, 0);
                }
                else if (RouteItemType == RouteItemTypeEnum.Document)
                {
                    foreach (var DocumentItemToRoute in Documents2Route)
                    {

                        await busCPCL.RouteViaUserOrGroupAsync(App.ServerURL, App.Token, GetCancellationToken, DocumentItemToRoute.CabinetID, DocumentItemToRoute.DocumentID, "document", SelectedSendToMdl.ID, IsGroup, Notes, IsPrivateRoute);
                        if (IsPrivateRoute == true)
                        {
                            DocumentItemToRoute.StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Private;
                        }
                        else
                        {
                            DocumentItemToRoute.StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Public;
                        }
                        await this.DisplayAlert(App.NameOfApp, $"Item '{DocumentItemToRoute.Title}' was routed.", "Ok");
                    }

                    IxbeLio.Common.GlobalEvents.FireWorkflowNewItemRoutedEvent(Documents2Route[0].CabinetID, Documents2Route[0].FolderID, Documents2Route[0].DocumentID);
                }

                await Navigation.PopModalAsync();
            }
            catch(Exception ex)
            { 
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// First checks that exactly one item is queued. It then works out the destination from the
        /// current step. When that destination is another rule, it switches SelectedRuleMdl,
        /// reloads the prompt and returns without routing, and the user presses Route again for the
        /// new rule. For example, a Direct step whose first choice is a Rule with SendToID 12 calls
        /// SelectRule(12) and rebuilds the prompt for rule 12.
        /// </summary>
        private async void RouteWithRule(WorkflowRuleModel RuleModel)
        {
            try
            {

                if (RouteItemType == RouteItemTypeEnum.Folder)
                {
                    if (Folders2Route.Count == 0)
                    {
                        throw new Exception("There are no folders to route.");
                    }
                    if (Folders2Route.Count >= 2)
                    { 
                        throw new Exception("Only one folder is allowed to be routed via a rule.");
                    }
                }
                else if (RouteItemType == RouteItemTypeEnum.Document)
                {
                    if (Documents2Route.Count == 0)
                    {
                        throw new Exception("There are no documents to route.");
                    }
                    if (Documents2Route.Count >= 2)
                    {
                        throw new Exception("Only one document is allowed to be routed via a rule.");
                    }
                }
                else
                {
                    throw new Exception("Invalid PageType");
                }

                // Stays "0" for a sub-rule step whose destination is not a rule, because only the
                // Direct, pick-list and user-input branches assign a target.
                String ToID = "0";
                int SubRuleID = 0;

                clsWorkflow busCPCL = new clsWorkflow();

                WorkflowDestinationType DestType;
                switch (PreProcRuleInfo.StepType)
                { 
                    case WorkflowStepType.IsSubRuleToRun:

                        // A sub-rule step takes its target from the first choice. A non-rule
                        // destination falls through to route with ToID still "0".
                        SubRuleID = PreProcRuleInfo.ChoiceList[0].SendToID;
                        DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
                        if (PreProcRuleInfo.ChoiceList[0].DestinationType == WorkflowDestinationType.Rule)
                        {
                            //Pick target route
                            SelectRule(SubRuleID);
                            await BuildTheRouteUI();
                            return;
                        }
                            
                        
                        break;
                    case WorkflowStepType.Direct:

                        DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
                        ToID = PreProcRuleInfo.ChoiceList[0].SendToID.ToString();

                        if (DestType == WorkflowDestinationType.Rule)
                        {
                            //Pick target route
                            SubRuleID = PreProcRuleInfo.ChoiceList[0].SendToID;
                            SelectRule(SubRuleID);
                            await BuildTheRouteUI();
                            return;
                        }
                        break;
                    case WorkflowStepType.UserChoiceFromPickList:

                        // Reads the chosen entry by SelectedIndex. BuildTheRouteUI selects index 0
                        // whenever choices exist.
                        var CurPickedItem = ((List<WorkflowUserChoiceViewModel>)pkUserPickList.ItemsSource)[pkUserPickList.SelectedIndex];
                        if (CurPickedItem.DestinationType == WorkflowDestinationType.Rule)
                        {
                            //Pick target route
                            SubRuleID = CurPickedItem.SendToID;
                            SelectRule(SubRuleID);
                            await BuildTheRouteUI();
                            return;
                        }
                        else
                        { 
                            DestType = CurPickedItem.DestinationType;
                            ToID = CurPickedItem.SendToID.ToString();
                        }
                        break;

                   case WorkflowStepType.UserInput:

                        DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
                        // For a user-input step the typed text itself is sent as the destination
                        // ID.
                        ToID = txtRuleUserInput.Text;

                        if (RouteItemType == RouteItemTypeEnum.Folder)
                        {
                            // The server checks the typed value against the rule. A non-zero
                            // result is a rule to switch to, and zero means route directly with
                            // the text. Only the document branch rejects blank input before
                            // calling.
                            SubRuleID = await busCPCL.EvaluateValueForRuleOnStartAsync(App.ServerURL, 
                                                                                       App.Token,
                                                                                       GetCancellationToken,
                                                                                       RuleModel.RuleID,
                                                                                       Folders2Route[0].CabinetID,
                                                                                       Folders2Route[0].FolderID,
                                                                                       0,
                                                                                       txtRuleUserInput.Text);

                        }
                        else if (RouteItemType == RouteItemTypeEnum.Document)
                        {
                            if (string.IsNullOrWhiteSpace(txtRuleUserInput.Text))
                            {
                                throw new Exception("Please provide input for the rule.");
                            }

                            SubRuleID = await busCPCL.EvaluateValueForRuleOnStartAsync(App.ServerURL,
                                                                                       App.Token,
                                                                                       GetCancellationToken,
                                                                                       RuleModel.RuleID,
                                                                                       Documents2Route[0].CabinetID,
                                                                                       Documents2Route[0].FolderID,
                                                                                       Documents2Route[0].DocumentID,
                                                                                       txtRuleUserInput.Text);


                        }

                        //check subRuleID to see if it's a rule to launch
                        if (SubRuleID != 0)
                        {
                            //Pick target route
                            SelectRule(SubRuleID);
                            await BuildTheRouteUI();
                            return;
                        }

                        break;

                    default:
                        throw new Exception("Unknown Workflow Step Type.");
                }

                //Final destination to role route to try
                
                //not private
                bool IsPrivateRoute = false;

                //Routing is determined by routing type
                int CabID;
                int ItemID;
                // Takes the cabinet and item ID from the single queued item. The earlier checks
                // guarantee exactly one.
                if (RouteItemType == RouteItemTypeEnum.Folder)
                {
                    CabID = Folders2Route[0].CabinetID;
                    ItemID = Folders2Route[0].FolderID;
                }
                else if (RouteItemType == RouteItemTypeEnum.Document)
                {
                    CabID = Documents2Route[0].CabinetID;
                    ItemID = Documents2Route[0].DocumentID;
                }
                else
                {
                    throw new Exception("Invalid PageType.");
                }

                //set router type

                string RouterType = "folder";
                // The item kind string must match the page's kind, "folder" by default or
                // "document".
                if (RouteItemType == RouteItemTypeEnum.Document)
                {
                    RouterType = "document";
                }

                // Routes with the rule passed in, which is SelectedRuleMdl at the time Route was
                // pressed, and always as non-private.
                await busCPCL.RouteViaRuleAsync(App.ServerURL, App.Token, GetCancellationToken, CabID, ItemID, RouterType, RuleModel.RuleID, DestType, ToID.ToString(), Notes, IsPrivateRoute);
               
                //Finish route
                if (RouteItemType == RouteItemTypeEnum.Folder)
                {
                    // After the server accepts the route, the first folder's local status is set
                    // to Public before the routed event is raised.
                    var retJsonFol = new List<FolderModel>();

                    //Update to send queued
                    Folders2Route[0].StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Public;
                    retJsonFol.Add(Folders2Route[0]);

                    if (retJsonFol.Count > 0)
                    {
                        IxbeLio.Common.GlobalEvents.FireWorkflowNewItemRoutedEvent(retJsonFol[0].CabinetID, retJsonFol[0].FolderID, 0);
                    }

                    await this.DisplayAlert(App.NameOfApp, "Folder was routed.", "Ok");
                }
                else if (RouteItemType == RouteItemTypeEnum.Document)
                {
                    var retJsonDoc = new List<IxbeLio.ViewModels.DocumentViewModel>();
                    // The document's local status is set to Public before the routed event carries
                    // its cabinet, folder and document IDs.
                    Documents2Route[0].StatusID = (int)global::Cabinet.Portable.Models.Enumerations.Status.Public;
                    retJsonDoc.Add(Documents2Route[0]);
                    if (retJsonDoc.Count > 0)
                    {
                        IxbeLio.Common.GlobalEvents.FireWorkflowNewItemRoutedEvent(retJsonDoc[0].CabinetID, retJsonDoc[0].FolderID, retJsonDoc[0].DocumentID);
                    }

                    await this.DisplayAlert(App.NameOfApp, "Document was routed.", "Ok");
                }
                // The page closes only after the route and its alert have finished. Any earlier
                // exception leaves it open with the error shown.
                await Navigation.PopModalAsync();

            }
            catch (Exception ex)
            { 
                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Looks the rule up in the cached RuleList. When no rule matches, SelectedRuleMdl is left
        /// unchanged, so the next BuildTheRouteUI reloads the same rule's prompt.
        /// </summary>
        private void SelectRule(int RuleID)
        {
            //Sets SelectedRuleMdl to the rule found in RuleList

            var FoundRule = RuleList.FirstOrDefault(i => i.RuleID == RuleID);

            if (FoundRule != null)
            {
                SelectedRuleMdl = FoundRule;
                return;
            }
        }

        /// <summary>
        /// A selected rule takes precedence over a manual destination. With neither set, the user
        /// is asked to pick one.
        /// </summary>
        private async void btnRoute_Clicked(object sender, EventArgs e)
        {
            //Route  
            try
            { 
                //check
                if(SelectedRuleMdl != null)
                {
                    RouteWithRule(SelectedRuleMdl);
                }
                else if(SelectedSendToMdl != null)
                {
                    RouteManual();
                }
                else
                {
                    await this.DisplayAlert(App.NameOfApp, "Please select a group or user.", "Ok");
                    return;
                }

            }
            catch (Exception ex)
            {

                await this.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }


        /// <summary>
        /// Closes this modal page without routing.
        /// </summary>
        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        private void txtNote_Tapped(object sender, EventArgs args)
        {
            ShowNoteEditor();
        }

        private void btnEditNote_Clicked(object sender, EventArgs args)
        {
            ShowNoteEditor();
        }

        /// <summary>
        /// Opens a full-screen editor pre-filled with the current trimmed note.
        /// </summary>
        private void ShowNoteEditor()
        {
            EditorPage FullScreenEditorPage = new EditorPage();
            FullScreenEditorPage.NoteText = Notes;
            // Guards against a repeated TextCompleted event, so the note is written once and the
            // editor is popped only once.
            bool AlreadyHandledTextCompleteEvent = false;

            FullScreenEditorPage.TextCompleted += async () =>
            {
                if (!AlreadyHandledTextCompleteEvent)
                {
                    AlreadyHandledTextCompleteEvent = true;
                    Notes = FullScreenEditorPage.NoteText;
                    await Navigation.PopModalAsync();
                }
            };

            //Display new page
            base.Navigation.PushModalAsync(FullScreenEditorPage);
        }





    }
}
