/*
 * Shows the signed-in user's workflow items from the Cabinet server in a list, and lets the user
 * claim, route, hold or release them, edit folders, check documents in and out, and filter the
 * list by title. LoadWorkflowItems fetches the items, keeps the full set in UnfilteredWorkflows
 * and binds it to the list. A search binds a new filtered collection that holds the same item
 * objects, so later removals must touch both collections. Taps, item-menu messages and info
 * messages all pass through CheckFirstTouch before any navigation or action. Page handlers are
 * attached in OnAppearing and removed in OnDisappearing, while the two GlobalEvents handlers live
 * from the constructor until Dispose.
 */
using IxbeLio.Common;
using IxbeLio.SharedUI;
using IxbeLio.UI.Document;
using IxbeLio.UI.Folder;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Document;
using Cabinet.Portable.Models.Workflow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using WorkFlowType = Cabinet.Portable.Models.Workflow.Enumerations.WorkFlowType;

namespace IxbeLio.UI.Workflow
{
    public partial class WorkflowPage : ContentPage
    {
        /// <summary>
        /// Login manager passed in by the caller. It is handed on to DocumentPage and used to set
        /// the details pane in split view.
        /// </summary>
        private ILoginManager iml;
        /// <summary>
        /// Toolbar button created in HandleMenus. Its Clicked handler is attached in
        /// AddRemoveEventHandlers, so HandleMenus must run before the first OnAppearing, which the
        /// constructor ensures.
        /// </summary>
        private ToolbarItem mnuItmMenu = null;
        /// <summary>
        /// Shared token source for server calls. LoadWorkflowItems and CheckFirstTouch create it
        /// only when it is null, while ShowItemMenu and SetItemHoldStatus replace it with a new one
        /// each time.
        /// </summary>
        private CancellationTokenSource CancelSource;
        /// <summary>
        /// Full item list from the last load. Search results are separate collections built from
        /// it, so clearing the search or the search text rebinds this list.
        /// </summary>
        private ObservableCollection<WorkflowViewModel> UnfilteredWorkflows;
        /// <summary>
        /// Set once the "WorkflowItemProcessed" subscription exists. It prevents a second
        /// registration, which would run the removal handler twice for each message.
        /// </summary>
        private bool IsSubscribedWorkflowItemProcessed = false;

        #region Class constructors and destructors        
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="il">Login Detail for Workflow items.  This is passed from the NavigationPage</param>
        public WorkflowPage(ILoginManager il)
        {
            InitializeComponent();
            // The page style comes from the application resources. The next line then copies the
            // resulting page background to the list.
            Style = (Style)Application.Current.Resources["DefaultPageStyle"];
            lstWorkflowItems.BackgroundColor = BackgroundColor;

            // Set controls
            this.iml = il;

            // Handle Menu Button and status bar
            HandleMenus();

            // These are subscribed here rather than in OnAppearing so that check-outs and folder
            // edits made on pages pushed on top still update this list. They are only removed in
            // Dispose.
            GlobalEvents.FolderEditEvent += GlobalEvents_FolderEditEvent;
            GlobalEvents.DocumentCheckOutActionEvent += GlobalEvents_DocumentCheckOutActionEvent;
            // Pull-to-refresh reloads every item from the server, replacing the bound list and any
            // filter that is showing.
            lstWorkflowItems.RefreshCommand = new Command(() =>
            {
                LoadWorkflowItems();
                lstWorkflowItems.IsRefreshing = false;
            });
        }

        /// <summary>
        /// Class destructor
        /// </summary>
        ~WorkflowPage()
        {
        }

        /// <summary>
        /// Load the work items onAppear.  Only call LoadItems if the itemsource empty.
        /// </summary>
        private void LoadWorkFlowOnAppearing()
        {
            // Any failure here is swallowed, so appearing never shows an error from this step.
            try
            {
                // ItemsSource is null only before the first successful load. Returning to the page
                // therefore keeps the current list and filter instead of fetching again.
                if (lstWorkflowItems.ItemsSource == null)
                {
                    LoadWorkflowItems();
                }
            }
            catch (Exception) { }
        }
        #endregion
        #region Control and Page Events
        /// <summary>
        /// On appearing, load work flow items
        /// </summary>
        protected override void OnAppearing()
        {
            // Handlers are attached before loading. The matching removal in OnDisappearing keeps
            // them from stacking up each time the page reappears.
            AddRemoveEventHandlers(true);
            LoadWorkFlowOnAppearing();

            base.OnAppearing();
        }

        /// <summary>
        /// Override OnDisappearing
        /// </summary>
        protected override void OnDisappearing()
        {
            //Remove the event handles
            AddRemoveEventHandlers(false);

            // The GlobalEvents handlers and the "WorkflowItemProcessed" subscription are not
            // removed here, so they keep working while other pages cover this one.
            base.OnDisappearing();
        }

        /// <summary>
        /// Dispose of this class elements
        /// </summary>
        public void Dispose()
        {
            // Teardown order matters. Global events and page handlers are detached while the
            // controls still exist, and only then are the controls nulled. An exception part-way
            // stops the remaining steps without any message.
            try
            {
                GlobalEvents.FolderEditEvent -= GlobalEvents_FolderEditEvent;
                GlobalEvents.DocumentCheckOutActionEvent -= GlobalEvents_DocumentCheckOutActionEvent;
                // This must run before the controls below are set to null, because its removal
                // branch skips any control that is already null.
                AddRemoveEventHandlers(false);

                lstWorkflowItems.RefreshCommand = null;
                txtSearch.Content = null; txtSearch = null;
                HamburgerMenu.RemoveHandlers();
                HamburgerMenu.Content = null; HamburgerMenu = null;
                MyNavBar.Content = null; MyNavBar = null;
                lstWorkflowItems.BindingContext = null;  lstWorkflowItems.ItemTemplate = null;
                lstWorkflowItems.ItemsSource = null; lstWorkflowItems = null;
                ViewTapOut.RemoveHandlers();
                ViewTapOut.Content = null; ViewTapOut = null;

                mainGrid.ColumnDefinitions.Clear();
                mainGrid.RowDefinitions.Clear();
                mainGrid = null;
                iml = null;
                Content = null;
            }
            catch (System.Exception)
            { }
        }
        #region Add Remove event handlers
        /// <summary>
        /// Add or remove event handlers based on the Boolean AddTheEvents
        /// </summary>
        /// <param name="AddTheEvents">Added the event handlers or remove</param>
        private void AddRemoveEventHandlers(bool AddTheEvents = true)
        {
            try
            {
                // The add branch assumes every control exists. The remove branch checks each one
                // for null because Dispose may already have cleared them.
                if (AddTheEvents)
                {
                    //Add Event handlers
                    ViewTapOut.AddHandlers();
                    mnuItmMenu.Clicked += OpenMenuView;
                    lstWorkflowItems.ItemTapped += lstWorkflowItems_OnItemTapped;
                    MyNavBar.OpenMenuRequested += OpenMenuView;
                    HamburgerMenu.AddHandlers();
                    txtSearch.AddHandlers();
                    txtSearch.SearchPressed += txtSearch_SearchPressed;
                    txtSearch.CancelPressed += txtSearch_CancelPressed;
                    txtSearch.SearchTextChanged += txtSearch_SearchTextChanged;
                    // Item cells publish these messages with their own WorkflowViewModel as
                    // sender. The null source accepts any sender, and the subscriptions are
                    // dropped on disappearing so a hidden page does not react.
                    MessagingCenter.Subscribe<WorkflowViewModel>(this, "ShowItemMenu", (sender) =>
                    {
                        ShowItemMenu(sender);
                    }, null);
                    MessagingCenter.Subscribe<WorkflowViewModel>(this, "ShowItemInformation", (sender) =>
                    {
                        ShowItemInfomation(sender);
                    }, null);
                }
                else
                {
                    //Remove Event handlers
                    if (ViewTapOut != null) { ViewTapOut.RemoveHandlers(); }
                    if (mnuItmMenu != null) { mnuItmMenu.Clicked -= OpenMenuView; }
                    if (lstWorkflowItems != null) { lstWorkflowItems.ItemTapped -= lstWorkflowItems_OnItemTapped; }
                    if (MyNavBar != null) { MyNavBar.OpenMenuRequested -= OpenMenuView; }
                    if (HamburgerMenu != null) { HamburgerMenu.RemoveHandlers(); }
                    if (txtSearch != null)
                    {
                        txtSearch.RemoveHandlers();
                        txtSearch.SearchPressed -= txtSearch_SearchPressed;
                        txtSearch.CancelPressed -= txtSearch_CancelPressed;
                        txtSearch.SearchTextChanged -= txtSearch_SearchTextChanged;
                    }
                    // Unsubscribing removes both message handlers by name. This keeps the add and
                    // remove branches symmetric across appear/disappear cycles.
                    MessagingCenter.Unsubscribe<WorkflowViewModel>(this, "ShowItemInformation");
                    MessagingCenter.Unsubscribe<WorkflowViewModel>(this, "ShowItemMenu");
                }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Has an empty body, so a toggled favourite causes no change on this page.
        /// </summary>
        public void FavoriteToggled(FavoriteViewModel Favorite)
        {
        }

        /// <summary>
        /// Reflects a check-in, check-out or undo on the matching document item's IsCheckedOut
        /// flag. Because filtered and full collections share item objects, the cell updates
        /// whichever list is showing.
        /// </summary>
        async private void GlobalEvents_DocumentCheckOutActionEvent(GlobalEvents.CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            try
            {
                //Grab The workflow item added to the doc
                var item = (lstWorkflowItems.ItemsSource as ObservableCollection<WorkflowViewModel>).FirstOrDefault(i => i.Type == WorkFlowType.Document && i.CabinetID == CabinetID && i.DocumentID == DocumentID);
                switch (CheckoutAction)
                {
                    // Both Checkin and UndoCheckout clear the flag, and Checkout sets it. Actions
                    // not listed leave the item unchanged.
                    case GlobalEvents.CheckoutActionEnum.Checkin:
                        if (item != null) { item.IsCheckedOut = false; }
                        break;
                    case GlobalEvents.CheckoutActionEnum.Checkout:
                        if (item != null) { item.IsCheckedOut = true; }
                        break;
                    case GlobalEvents.CheckoutActionEnum.UndoCheckout:
                        if (item != null) { item.IsCheckedOut = false; }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure during the lookup is shown to the user in an alert.
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Refreshes the title of a folder item after that folder is edited elsewhere. The work is
        /// marshalled to the main thread because it reads the list and changes a bound item.
        /// </summary>
        public void GlobalEvents_FolderEditEvent(int CabinetID, int FolderID)
        {
            //Fire this code on the main thread
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    //Get the item and update the index of the item and grab the title field
                    var item = (lstWorkflowItems.ItemsSource as ObservableCollection<WorkflowViewModel>).FirstOrDefault(i => i.Type == WorkFlowType.Folder && i.CabinetID == CabinetID && i.FolderID == FolderID);
                    if (item != null)
                    {
                        // These calls use a default token, so they are not tied to CancelSource.
                        // Any error is swallowed and the title simply stays as it was.
                        var FolderDataModel = await new global::Cabinet.Portable.clsFolder().GetFolderAsync(App.ServerURL, App.Token, default(CancellationToken), CabinetID, FolderID);
                        await FolderDataModel.PopulateCabinetInfo(App.ServerURL, App.Token, default(CancellationToken), null);
                        // The title is read from DefaultIndex only after PopulateCabinetInfo has
                        // completed on the fetched folder.
                        item.Title = FolderDataModel.DefaultIndex;
                    }
                }
                catch (Exception) { }
            });
        }
        /// <summary>
        /// Show or Hide the menu
        /// </summary>
        /// <param name="sender">ToolBarItem</param>
        /// <param name="e">default event args</param>
        private void OpenMenuView(object sender, EventArgs e)
        {
            try
            {
                // Focus is taken off the search entry before the menu's visibility is flipped.
                txtSearch.SetFocusOnEntry(false);
                // Each call toggles the menu: hidden becomes visible and visible becomes hidden.
                if (HamburgerMenu.IsVisible == false)
                {
                    HamburgerMenu.IsVisible = true;
                }
                else
                {
                    HamburgerMenu.IsVisible = false;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hanlde Menus for this page.
        /// </summary>
        private void HandleMenus()
        {
            try
            {
                // The icon comes from the "menu.png" file, and its click is wired later in
                // AddRemoveEventHandlers.
                mnuItmMenu = new ToolbarItem { Text = "Menu", IconImageSource = ImageSource.FromFile("menu.png") };
                ToolbarItems.Add(mnuItmMenu);

                //Handle Staus bar on Andriod.
                if (Device.RuntimePlatform == "Android")
                {
                    NavigationPage.SetTitleIconImageSource(this, ImageSource.FromFile("appicon.png"));
                    if (App.IsSplitView)
                    {
                        MyNavBar.ParentPage = this;
                        MyNavBar.IsVisible = true;
                    }
                }

                //Handle an Iphone X change
                if (App.IsSplitView && Device.RuntimePlatform == "iOS")
                {
                    grdColumnSpliter.Width = 1;
                }
                else
                {
                    grdColumnSpliter.Width = 0;
                    MyNavBar.Padding = new Thickness(0);
                }


            }
            catch (Exception) { }
        }
        #region Back Button
        /// <summary>
        /// Handle back button and suppress XForms because we are doing a modal
        /// </summary>
        /// <returns>True stops the call and false does not stop the call</returns>
        protected override bool OnBackButtonPressed()
        {
            // The back button toggles the hamburger menu. Returning true stops the platform from
            // popping this page.
            OpenMenuView(null, null);
            return true;
        }

        #endregion
        #region APP logic to call Cabinet PCL                            
        /// <summary>
        /// Load the items to the list view
        /// </summary>
        async private void LoadWorkflowItems()
        {
            // A fetch shows the tap-out overlay and refresh spinner, then loads items and binds
            // them. The finally block hides both on success and failure alike.
            try
            {
                ViewTapOut.IsVisible = true;
                lstWorkflowItems.IsRefreshing = true;
                // An existing token source is reused, so repeated loads share one token.
                if (CancelSource == null) { CancelSource = new CancellationTokenSource(); }

                //Get Data here
                var resJsStr = JsonConvert.SerializeObject(await new global::Cabinet.Portable.clsWorkflow().GetWorkFlowItemsAsync(App.ServerURL, App.Token, CancelSource.Token));
                UnfilteredWorkflows = (ObservableCollection<WorkflowViewModel>)JsonConvert.DeserializeObject(resJsStr, typeof(ObservableCollection<WorkflowViewModel>));
                // Binding the full list replaces any filtered view, even though the search text
                // may still be in the box.
                lstWorkflowItems.ItemsSource = UnfilteredWorkflows;
            }
            catch (Exception ex)
            {
                ViewTapOut.IsVisible = false;
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                lstWorkflowItems.IsRefreshing = false;
                ViewTapOut.IsVisible = false;
            }
        }

        /// <summary>
        /// This method will check the work flow item and see if the item is in a group status.  If yes then it will pull the
        /// the WF item and update the status and 'touch it'
        /// </summary>
        /// <param name="SelectedWFVMItem">The Work Flow Item being accessed</param>
        /// <returns>True if the Work Flow item is ready to be accessed / False if not.</returns>
        async private Task<bool> CheckFirstTouch(WorkflowViewModel SelectedWFVMItem)
        {
            // Returns true when the caller may go on. Exceptions from the server calls are not
            // caught here and reach the caller's alert.
            if (CancelSource == null) { CancelSource = new CancellationTokenSource(); }
            var CabinetPCL = new global::Cabinet.Portable.clsWorkflow();
            // Group items are re-checked on the server, because another user may have claimed the
            // item since the list was loaded.
            if (SelectedWFVMItem.IsGroup)
            {
                //Get the status of the item and check if its still in a group (another user beat me to access this item)
                var res = await CabinetPCL.GetWorkFlowItemInfoAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedWFVMItem.WorkFlowID);
                // The server copy is no longer with a group, so another user claimed it between
                // loading the list and this tap. It is taken out of the bound list and the full list.
                if (res.IsGroup == false)
                {
                    // The item is removed from the bound collection and from UnfilteredWorkflows.
                    // Both matter because a filtered list is a separate collection holding the
                    // same objects.
                    await DisplayAlert(App.NameOfApp, $"This item has already been claimed by user {res.CurrentUserName}.", "Ok");
                    var col = lstWorkflowItems.ItemsSource as ObservableCollection<WorkflowViewModel>;
                    var wfItem = col.FirstOrDefault(i => i.WorkFlowID == SelectedWFVMItem.WorkFlowID);
                    if (wfItem != null) { col.Remove(wfItem); UnfilteredWorkflows.Remove(wfItem); }
                    return false;
                }
                else //The item is in a group so ask the user if they want to remove this item from the group (Touch the item)
                {
                    // With no cancel or destroy button, any result other than "Yes", including a
                    // dismissed sheet, counts as declining and returns false.
                    var res2 = await DisplayActionSheet("This item is currently with a group.  Would you like to claim this item?", null, null, "Yes", "No");
                    if (res2 == "Yes")
                    {
                        await CabinetPCL.SetFirstTouchAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedWFVMItem.WorkFlowID);
                        // The status is read back right after claiming, because the new status is
                        // only known from the server.
                        var info = await CabinetPCL.GetWorkFlowItemInfoAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedWFVMItem.WorkFlowID);//This is not a great idea, but we need the status right away
                        // Local fields are set to the current user so the cell shows the claim
                        // without a reload.
                        SelectedWFVMItem.IsGroup = false;
                        SelectedWFVMItem.ToID = App.CabinetUserID; SelectedWFVMItem.ToUserName = App.CabinetUserName;
                        SelectedWFVMItem.SetStatus = info.Status;
                        return true;
                    }
                    else { return false; }
                }
            }
            else if (SelectedWFVMItem.Status == global::Cabinet.Portable.Enumerations.Status.Available)
            {
                await CabinetPCL.SetFirstTouchAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedWFVMItem.WorkFlowID);
                SelectedWFVMItem.SetStatus = global::Cabinet.Portable.Enumerations.Status.InProcess;
            }
            // Items in any other status, such as InProcess or Hold, pass through with no server
            // call.
            return true;
        }
        #endregion
        #region List View events 
        async private void lstWorkflowItems_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // This guards the handler when it is called with no event arguments.
                if (e == null) return; // has been set to null, do not 'process' tapped event

                //When the item is accessed check for first touch.  If the item is in a group the user gets an option to move the item 
                //from group to the user.  If you do not remove the item from group then nothing happens. 
                var SelectedWFVMItem = e.Item as WorkflowViewModel;
                // The tapped row is highlighted before the awaits, so it stays marked during
                // server calls and dialogs.
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
                // Stops here if the user declined the claim or another user already claimed the
                // item.
                if (await CheckFirstTouch(SelectedWFVMItem) == false) return;

                switch (SelectedWFVMItem.Type)
                {
                    case WorkFlowType.Folder:
                        // A folder item opens a DocumentPage for that cabinet and folder, and the
                        // page is given this page's login manager.
                        DocumentPage Docs = new DocumentPage(new FolderViewModel { CabinetID = SelectedWFVMItem.CabinetID, FolderID = SelectedWFVMItem.FolderID }, 0, "");
                        Docs.iml = this.iml;
                        if (App.IsSplitView) { iml.SetDetailsPage(null, true); } //This is to reset the Detail Screen for this iPad which just went from shown or hidden mode.
                        await Navigation.PushAsync(Docs);
                        break;
                    case WorkFlowType.Document:
                        // A document item opens a preview. In split view it goes to the details
                        // pane instead of being pushed.
                        DocPreviewPage dp = new DocPreviewPage(new DocumentViewModel { CabinetID = SelectedWFVMItem.CabinetID, FolderID = SelectedWFVMItem.FolderID, DocumentID = SelectedWFVMItem.DocumentID, Title = SelectedWFVMItem.Title });
                        if (App.IsSplitView == false)
                            await Navigation.PushAsync(dp);
                        else
                        {
                            iml.SetDetailsPage(dp, true);
                        }
                        break;
                    // Bundle, Distribution and any other type only show an alert.
                    case WorkFlowType.Bundle:
                    case WorkFlowType.Distribution:
                    default:
                        await DisplayAlert(App.NameOfApp, "Type not yet supported.", "Ok");
                        break;
                }
                //Make sure its not transparent after navigation is popped
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
            }
            catch (Exception ex)
            {
                // Failures from CheckFirstTouch or navigation are shown to the user in an alert.
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Opens the action sheet for an item after the claim check, then either handles the chosen
        /// action inline or opens the routing page modally for the six routing choices.
        /// </summary>
        async private void ShowItemMenu(WorkflowViewModel SelectedWFVMItem)
        {
            try
            {
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
                if (await CheckFirstTouch(SelectedWFVMItem) == true)
                {
                    string Action = "";
                    // Held items offer only "Release", apart from "Close".
                    if (SelectedWFVMItem.Status == global::Cabinet.Portable.Enumerations.Status.Hold) //Hold Actions
                    {
                        Action = await DisplayActionSheet("Workflow", "Close", null, "Release");
                    }
                    else //Show action based on the Work flow type                       
                    {
                        // The overlay covers the page while the document is fetched, and it is
                        // hidden again before the sheet appears.
                        ViewTapOut.IsVisible = true;
                        var Buttons2Show = new List<string>();
                        Buttons2Show.Add("Approve");
                        Buttons2Show.Add("Forward");
                        Buttons2Show.Add("Approve And File");
                        Buttons2Show.Add("Reject");
                        Buttons2Show.Add("Reject And File");
                        Buttons2Show.Add("Hold");
                        //If its a folder we can allow the edit
                        if (SelectedWFVMItem.Type == WorkFlowType.Folder)
                        {
                            Buttons2Show.Add("Edit");
                        }
                        else if (SelectedWFVMItem.Type == WorkFlowType.Document)//If its a document then we want to allow checkout checkin if neceessary
                        {
                            // A fresh token source replaces the shared one for this document
                            // lookup.
                            CancelSource = new CancellationTokenSource();
                            var doc = await new global::Cabinet.Portable.clsDocument().GetDocumentAsync(App.ServerURL, App.Token, CancelSource.Token, SelectedWFVMItem.CabinetID, SelectedWFVMItem.DocumentID);
                            // Whether this user holds the check-out comes from the server copy's
                            // StatusUserID. Checked out by this user gives Open In, Check-In and
                            // Undo Checkout; by another user, only Open In; not checked out, Open
                            // In and Checkout.
                            if (SelectedWFVMItem.IsCheckedOut && doc.StatusUserID == App.CabinetUserID)
                            {
                                Buttons2Show.Add("Open In");
                                Buttons2Show.Add("Check-In");
                                Buttons2Show.Add("Undo Checkout");
                            }
                            else if (SelectedWFVMItem.IsCheckedOut && doc.StatusUserID != App.CabinetUserID)
                            {
                                Buttons2Show.Add("Open In");
                            }
                            else
                            {
                                Buttons2Show.Add("Open In");
                                Buttons2Show.Add("Checkout");
                            }
                        }
                        ViewTapOut.IsVisible = false;
                        Action = await DisplayActionSheet("Workflow", "Close", null, Buttons2Show.ToArray());
                    }

                    // The defaults equal the "Approve" choice. Any non-routing choice clears
                    // IsRouteAction so no routing page opens.
                    var IsRouteAction = true; //We only want to update the status if the user selected an updage
                    var actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.Approve;
                    var actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.Approved;
                    switch (Action)
                    {
                        case "Open In":
                            IsRouteAction = false;
                            SharedDocLoader.OpenInForDocument(SelectedWFVMItem.CabinetID, SelectedWFVMItem.DocumentID);
                            break;
                        case "Checkout":
                            IsRouteAction = false;
                            SharedDocLoader.OpenInForDocument(SelectedWFVMItem.CabinetID, SelectedWFVMItem.DocumentID, true);
                            break;
                        case "Check-In":
                            IsRouteAction = false;
                            SharedDocLoader.CheckIn(); //Document should be downloaded
                            break;
                        case "Undo Checkout":
                            IsRouteAction = false;
                            SharedDocLoader.UndoCheckout(SelectedWFVMItem.CabinetID, SelectedWFVMItem.DocumentID);
                            break;
                        case "Approve":
                            actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.Approve;
                            actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.Approved;
                            break;
                        case "Forward":
                            // "Forward" sends the Approve action type but records a
                            // ForceRouteForward trace.
                            actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.Approve;
                            actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.ForceRouteForward;
                            break;
                        case "Approve And File":
                            // Both file variants record the FileAndForward trace. They differ only
                            // in their action type.
                            actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.ApproveAndFile;
                            actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.FileAndForward;
                            break;
                        case "Reject":
                            actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.Reject;
                            actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.Rejected;
                            break;
                        case "Reject And File":
                            actType = global::Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType.RejectAndFile;
                            actTraceType = global::Cabinet.Portable.Enumerations.TraceAction.FileAndForward;
                            break;
                        case "Hold":
                            IsRouteAction = false;
                            // SetItemHoldStatus is async and not awaited, so the menu finishes
                            // before the server answers.
                            SetItemHoldStatus(SelectedWFVMItem, true);
                            break;
                        case "Release":
                            IsRouteAction = false;
                            SetItemHoldStatus(SelectedWFVMItem, false);
                            break;
                        case "Close":
                            IsRouteAction = false;
                            break;
                        case "Edit":
                            IsRouteAction = false;
                            // The folder editor opens modally for this cabinet and folder.
                            AddEditFolderPage addEditFolder = new AddEditFolderPage(false);
                            addEditFolder.CabinetID = SelectedWFVMItem.CabinetID;
                            addEditFolder.FolderID = SelectedWFVMItem.FolderID;
                            await Navigation.PushModalAsync(addEditFolder);
                            break;
                    }
                    if (IsRouteAction)
                    {
                        // The routing page receives the item, action type and trace type. Once it
                        // is pushed, the processed-message subscription is made, at most once per
                        // page.
                        var page = new WorkflowProcessRouteItem(SelectedWFVMItem, actType, actTraceType);
                        await Navigation.PushModalAsync(page);
                        SubscribeToWorkflowItemProcessed();
                    }
                }
                // The highlight is applied again after the menu, over whatever collection is bound
                // now.
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
            }
            catch (Exception er)
            {
                // Errors from the claim check, the document lookup or navigation are shown here in
                // an alert.
                await DisplayAlert(App.NameOfApp, er.Message, "Ok");

            }
        }

        #region Search Bar handler  
        /// <summary>
        /// Every text change filters again, so the list follows typing.
        /// </summary>
        private void txtSearch_SearchTextChanged(TextChangedEventArgs e)
        {
            FilterSearch();
        }

        /// <summary>
        /// Cancel rebinds the full list without reading the search text.
        /// </summary>
        private void txtSearch_CancelPressed()
        {
            try
            {
                lstWorkflowItems.ItemsSource = UnfilteredWorkflows;
            }
            catch (Exception) { }
        }

        private void txtSearch_SearchPressed()
        {
            FilterSearch();
        }

        private void FilterSearch()
        {
            // Empty or whitespace-only text shows the full list.
            if (string.IsNullOrWhiteSpace(txtSearch.Text))
            {
                lstWorkflowItems.ItemsSource = UnfilteredWorkflows;
            }
            else
            {
                try
                {
                    // Matches are case-insensitive substrings of Title; for example "inv" matches
                    // "Invoice 12". An item with a null Title throws, and the error is shown in an
                    // alert.
                    var items = UnfilteredWorkflows.Where(item => item.Title.ToLower().Contains(txtSearch.Text.ToLower()));
                    // The new collection holds the same objects as UnfilteredWorkflows, so changes
                    // to an item show in both.
                    lstWorkflowItems.ItemsSource = new ObservableCollection<WorkflowViewModel>(items.ToList());
                }
                catch (Exception ex)
                {
                    DisplayAlert(App.NameOfApp, ex.Message, "Ok");
                }
            }
        }
        #endregion
        /// <summary>
        /// Listens for items finished on the routing page. It is kept outside
        /// AddRemoveEventHandlers, so it stays active while the modal routing page covers this
        /// page.
        /// </summary>
        private void SubscribeToWorkflowItemProcessed()
        {
            if (IsSubscribedWorkflowItemProcessed == false)
            {
                // Removes the processed item by WorkFlowID from whichever collection is bound at
                // the time the message arrives, and from the full list a cleared search shows.
                MessagingCenter.Subscribe<WorkflowProcessRouteItem, WorkflowModel>(this, "WorkflowItemProcessed", (sender, arg) =>
                {
                    try
                    {
                        var col = lstWorkflowItems.ItemsSource as ObservableCollection<WorkflowViewModel>;
                        var wfItem = col.FirstOrDefault(i => i.WorkFlowID == arg.WorkFlowID);
                        if (wfItem != null) { col.Remove(wfItem); UnfilteredWorkflows.Remove(wfItem); }
                    }
                    catch (Exception)
                    {

                    }
                }, null);
                // The flag is set here and never cleared in this class, so one subscription serves
                // every routing action.
                IsSubscribedWorkflowItemProcessed = true;
            }
        }

        /// <summary>
        /// Opens the information page for an item after the claim check. Folders start on the
        /// Indexes view and documents on Information, and in split view the page goes to the
        /// details pane.
        /// </summary>
        async private void ShowItemInfomation(WorkflowViewModel SelectedWFVMItem)
        {
            try
            {
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
                if (await CheckFirstTouch(SelectedWFVMItem) == false) return;

                if (SelectedWFVMItem.Type == WorkFlowType.Folder)
                {
                    // Only the IDs are filled in on these models before they are passed to the
                    // information page.
                    var cab = new CabinetModel { CabinetID = SelectedWFVMItem.CabinetID };
                    var fol = new FolderViewModel { CabinetID = SelectedWFVMItem.CabinetID, FolderID = SelectedWFVMItem.FolderID };
                    var fip = new FolderInformationPage(cab, fol, FolderInformationPage.StartInfoPage.Indexes);
                    if (App.IsSplitView == false)
                        await Navigation.PushAsync(fip);
                    else
                        iml.SetDetailsPage(fip, true);
                }
                else if (SelectedWFVMItem.Type == WorkFlowType.Document)
                {
                    var dip = new DocumentInformationPage(new DocumentViewModel { CabinetID = SelectedWFVMItem.CabinetID, FolderID = SelectedWFVMItem.FolderID, DocumentID = SelectedWFVMItem.DocumentID }, DocumentInformationPage.StartInfoPage.Information);
                    if (App.IsSplitView == false)
                        await Navigation.PushAsync(dip);
                    else
                        iml.SetDetailsPage(dip, true);
                }
                else if (SelectedWFVMItem.Type == WorkFlowType.Bundle)
                {
                    // Bundle and Distribution items only show an alert, and any other type does
                    // nothing.
                    await DisplayAlert(App.NameOfApp, "Type bundle is not supported", "Ok");
                }
                else if (SelectedWFVMItem.Type == WorkFlowType.Distribution)
                {
                    await DisplayAlert(App.NameOfApp, "Type distribution is not supported", "Ok");
                }
                SetSelectedWorkflowItem(ref SelectedWFVMItem);
            }
            catch (Exception er)
            {
                await DisplayAlert(App.NameOfApp, er.Message, "Ok");
            }
        }
        /// <summary>
        /// Asks the server to hold or release the item. The local status changes only if the server
        /// reports success: Hold when holding, InProcess when releasing.
        /// </summary>
        async private void SetItemHoldStatus(WorkflowViewModel WFItem, bool PutOnHold)
        {
            try
            {
                var CabinetPCL = new global::Cabinet.Portable.clsWorkflow();
                // A new token source replaces the shared one for this call.
                CancelSource = new CancellationTokenSource();
                var IsProccessed = await CabinetPCL.SetHoldStatusAsync(App.ServerURL, App.Token, CancelSource.Token, WFItem.WorkFlowID, PutOnHold);
                // When the server returns false, the status stays as it was and no message is
                // shown.
                if (IsProccessed)
                {
                    if (PutOnHold)
                        WFItem.SetStatus = global::Cabinet.Portable.Enumerations.Status.Hold;
                    else
                        WFItem.SetStatus = global::Cabinet.Portable.Enumerations.Status.InProcess;
                }
            }
            catch (Exception er)
            {
                await DisplayAlert(App.NameOfApp, er.Message, "Ok");
            }
        }
        /// <summary>
        /// Clears the highlight on every item in the bound collection, then marks the given item
        /// green. When no collection is bound it does nothing, and items outside a filtered view
        /// keep their previous colour.
        /// </summary>
        private void SetSelectedWorkflowItem(ref WorkflowViewModel SelectedWFItem)
        {
            var col = lstWorkflowItems.ItemsSource as ObservableCollection<WorkflowViewModel>;
            if (col != null)
            {
                foreach (var item in col)
                {
                    // Every item in the bound collection is reset first, so at most one cell stays
                    // highlighted.
                    item.TheCellsBackGroundColor = Color.Transparent;
                }
                SelectedWFItem.TheCellsBackGroundColor = Color.FromHex("#D8F2C9");
            }
        }
        #endregion
        #endregion

    }
}
