/*
 * Shows a modal page that lets the user approve, forward, reject or file one workflow item, either
 * by following the rule attached to it or by a destination the user picks by hand. The constructor
 * fills the heading and loads the trace and notes. When the item's RuleID is positive, it asks the
 * server which step type applies and shows a label, text entry or pick list to match; otherwise it
 * shows the manual pick button. The route button dispatches to DoRuleRoute or DoManualRoute. Both
 * save the notes as remarks before calling the server, broadcast "WorkflowItemProcessed" on
 * success and close the page. A rule step that resolves to another rule sets the new rule ID and
 * reloads the step display with auto-routing on, so chained rules are walked until a non-rule
 * destination is reached.
 */
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models.Workflow;
using static Cabinet.Portable.Models.Workflow.Enumerations;
using IxbeLio.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using Xamarin.Forms;

namespace IxbeLio.UI.Workflow
{
	public partial class WorkflowProcessRouteItem : ContentPage
	{
		#region Private Variables
		/// <summary>
		/// The item being processed; its WorkFlowID, RuleID and Type drive every server call and
		/// choose between rule and manual routing.
		/// </summary>
		WorkflowViewModel WorkFlowViewMdl;
		/// <summary>
		/// The action chosen before the page opened; both route methods may switch an ApproveStep
		/// to a file variant, and any later route attempt from this page then sends the switched
		/// value.
		/// </summary>
		WorkflowActionType ActionTypeRequestedOnLoad;
		/// <summary>
		/// Passed unchanged to the server route calls; for ApproveStep it also picks the button
		/// caption.
		/// </summary>
		global::Cabinet.Portable.Enumerations.TraceAction TraceActionRequestedOnLoad;
		/// <summary>
		/// Result of the latest PreProcessRouteRuleAsync call; DoRuleRoute reads its StepType and
		/// ChoiceList, so it must be filled before a rule route runs.
		/// </summary>
		PreProcessRouteRuleModel PreProcRuleInfo;
		/// <summary>
		/// Source of the token most recently handed out by GetCancellationToken; only that token
		/// can be cancelled from the tap-out view.
		/// </summary>
		CancellationTokenSource CancelTokenSource;
		/// <summary>
		/// Destination picked from the manual search list, null until one is picked; DoManualRoute
		/// replaces it for the file actions.
		/// </summary>
		WorkflowSendToViewModel SelectedSendToMdl;
		List<WorkflowRuleModel> WorkflowRuleModels;
		List<WorkflowSendToModel> ManualToList;
		#endregion

		#region Constructor(s)
		/// <summary>
		/// LoadNotesAndTrace, LoadWorkflowRules and the rule display are started without being
		/// awaited, so the constructor returns before their server calls finish and they fill the
		/// controls later.
		/// </summary>
		public WorkflowProcessRouteItem(WorkflowViewModel WorkFlowViewMdl, WorkflowActionType ActionTypeRequestedOnLoad, global::Cabinet.Portable.Enumerations.TraceAction TraceActionRequestedOnLoad)
		{
			InitializeComponent();
			this.WorkFlowViewMdl = WorkFlowViewMdl;
			this.ActionTypeRequestedOnLoad = ActionTypeRequestedOnLoad;
			this.TraceActionRequestedOnLoad = TraceActionRequestedOnLoad;
			SetMainLabelTitle();
			LoadNotesAndTrace();
			// The step display is requested with AutoRouteIfPossible false, so nothing is sent
			// until the user presses the route button.
			if (this.WorkFlowViewMdl.RuleID > 0)//Has Rule ID, so automatic 
			{
				grdRuleInfoAndInput.IsVisible = true;
				btnManualPickTo.IsVisible = false;
				LoadWorkflowRules();
				_ = DisplayRuleApprovalItems(false);
			}
			else//Routing is manual
			{
				grdRuleInfoAndInput.IsVisible = false;
				btnManualPickTo.IsVisible = true;
			}
			// Only captions and visibility change here; the file actions hide the picker because
			// DoManualRoute sends them to folder ID 0 without asking. ApproveStep with a trace
			// action other than Routed or Forwarded keeps the caption from the layout.
			switch (ActionTypeRequestedOnLoad)
			{
				case WorkflowActionType.ApproveStep:
					if (this.TraceActionRequestedOnLoad == global::Cabinet.Portable.Enumerations.TraceAction.Routed)
						btnRoute.Text = "Approve";
					else
						if (this.TraceActionRequestedOnLoad == global::Cabinet.Portable.Enumerations.TraceAction.Forwarded)
							btnRoute.Text = "Forward";
					break;
				case WorkflowActionType.ApproveAndFile:
					lblDestination.IsVisible = false;
					btnManualPickTo.IsVisible = false;
					btnRoute.Text = "Approve & File";
					break;
				case WorkflowActionType.ApproveFileAndLock:
					lblDestination.IsVisible = false;
					btnManualPickTo.IsVisible = false;
					btnRoute.Text = "Approve, File, & Lock";
					break;
				case WorkflowActionType.RejectStep:
					btnRoute.Text = "Reject";
					break;
				case WorkflowActionType.RejectAndFile:
					lblDestination.IsVisible = false;
					btnManualPickTo.IsVisible = false;
					btnRoute.Text = "Reject & File";
					break;
			}
		}
		#endregion

		#region Button Event Handler(s)
		/// <summary>
		/// Fetches the item's trace, binds it to the list and copies the first entry's remarks into
		/// the notes box; any failure, including cancellation, is swallowed and leaves both as they
		/// were.
		/// </summary>
		private async void LoadNotesAndTrace()
		{
			try
			{
				var ctl = new clsWorkflow();
				string WFTraceJSONStr = await ctl.GetTraceAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowViewMdl.WorkFlowID);
				// The trace arrives as a JSON string: a JSON array of trace entries.
				List<TraceViewModel> TraceList = (List<TraceViewModel>)JsonConvert.DeserializeObject(WFTraceJSONStr, typeof(List<TraceViewModel>));
				// A null or empty list leaves the notes box unchanged, but the list is still bound
				// below.
				if (TraceList != null)
				{
					if (TraceList.Count > 0)
					{
						// Entry 0, in the order the server returned, is taken as the current note.
						Notes = TraceList[0].Remarks;
					}
				}
				lstNotesTrace.ItemsSource = TraceList;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Prefixes the title with the item kind, showing Envelope items as "Bundle"; any other
		/// type gives an empty heading.
		/// </summary>
		private void SetMainLabelTitle()
		{
			if (WorkFlowViewMdl.Type == WorkFlowType.Folder)
			{
				lblMain.Text = $"Folder: {WorkFlowViewMdl.Title}";
			}
			else if (WorkFlowViewMdl.Type == WorkFlowType.Document)
			{
				lblMain.Text = $"Document: {WorkFlowViewMdl.Title}";
			}
			else if (WorkFlowViewMdl.Type == WorkFlowType.Envelope)
			{
				lblMain.Text = $"Bundle: {WorkFlowViewMdl.Title}";
			}
			else
			{
				lblMain.Text = "";
			}
		}

		/// <summary>
		/// Displays label and entry/picklist to show rule approval steps.
		/// </summary>
        async System.Threading.Tasks.Task DisplayRuleApprovalItems(bool AutoRouteIfPossible)
		{
			try
			{
				// The step description is kept in PreProcRuleInfo for DoRuleRoute; errors are
				// swallowed, so a failed call leaves the controls and PreProcRuleInfo as they
				// were.
				int WorkFlowID = WorkFlowViewMdl.WorkFlowID;
				var ctlWF = new clsWorkflow();
				// The item's WorkFlowID is passed as the ID. The server decides the step
				// type and choices for the action requested on load.
				PreProcRuleInfo = await ctlWF.PreProcessRouteRuleAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowID, ActionTypeRequestedOnLoad);
				// Hides the destination label, manual button and heading, and starts with both
				// inputs hidden so each step type below shows only what it needs.
				grdRuleInfoAndInput.IsVisible = true;
				lblDestination.IsVisible = false;
				btnManualPickTo.IsVisible = false;
				lblMain.IsVisible = false;
				//Set all to invisible
				txtRuleUserInput.IsEnabled = true;
				txtRuleUserInput.IsVisible = false;
				pkUserPickList.IsVisible = false;
        // LookupStrategy and StaticUser need no input, so with AutoRouteIfPossible true, set only
        // by DoRuleRoute after moving to a new rule, they route at once; Choice and StaticValue
        // always wait for the user. Other step types change nothing beyond the reset above.
        switch (PreProcRuleInfo.StepType)
        {
          case WorkflowStepType.LookupStrategy:
            lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
						grdRuleInfoAndInput.IsVisible = true;
						//If no data is input then auto-post
						if (AutoRouteIfPossible)
						{
							// DoRuleRoute is not awaited here; it reports its own errors in an
							// alert.
							DoRuleRoute();
						}
						break;
					case WorkflowStepType.StaticUser:
						//Single destination, so no need to let the user pick
						lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
						grdRuleInfoAndInput.IsVisible = true;
						if (AutoRouteIfPossible)
						{
							DoRuleRoute();
						}
						break;
					case WorkflowStepType.Choice:
						//Sort out Choice objects
						lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
						pkUserPickList.IsVisible = false;

						// Copies the server's choice models into view models by a JSON round trip,
						// so properties with matching names carry over; a choice with SendToID 7
						// comes back as a view model with SendToID 7.
						var SerializedChoiceListResult = JsonConvert.SerializeObject(PreProcRuleInfo.ChoiceList);
						pkUserPickList.ItemsSource = (List<WorkflowUserChoiceViewModel>)JsonConvert.DeserializeObject(SerializedChoiceListResult, typeof(List<WorkflowUserChoiceViewModel>));
						if (PreProcRuleInfo.ChoiceList.Count > 0)
						{
							// Preselecting the first choice gives DoRuleRoute's SelectedIndex
							// lookup an item when the user leaves the picker alone.
							pkUserPickList.SelectedIndex = 0;
						}
						pkUserPickList.IsVisible = true;
						break;
					case WorkflowStepType.StaticValue:
						lblRuleDisplayLabel.Text = PreProcRuleInfo.Label;
						txtRuleUserInput.IsVisible = true;
						// Only the first choice's flag is read; when it is auto-populated, the
						// entry is shown but cannot be edited.
						if (PreProcRuleInfo.ChoiceList[0].IsAutoPopulated)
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
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Routes based off the selected Rule action
        /// </summary>
        async void DoRuleRoute()
		{
			try
			{
				// Works out a destination ID and type from the current step, then either moves the
				// item to another rule and starts over, or saves the notes and routes. ToID stays
				// "0" and DestType stays User unless a step sets them.
				WorkflowViewModel SelectedWFItem = WorkFlowViewMdl;
				string ToID = "0";
				int RuleID = 0;
				var ctlWF = new clsWorkflow();

				//Check if Reject has a note before processing it.
				if ((ActionTypeRequestedOnLoad.ToString().ToLower().TrimStart().StartsWith("reject")) && (string.IsNullOrWhiteSpace(Notes.Trim())))
				{
					// Reached for any action whose name begins with "reject" when Notes is empty;
					// Notes returns "" for whitespace, so a note of only spaces also stops the
					// reject.
					await DisplayAlert(App.NameOfApp, "Note is required on a reject.", "Ok");
					return;
				}

				WorkflowDestinationType DestType = WorkflowDestinationType.User;

				switch (PreProcRuleInfo.StepType)
				{
					// Only the first choice is used; ToID stays "0" and just DestType is taken
					// from that choice for the route call.
					case WorkflowStepType.LookupStrategy:
						RuleID = PreProcRuleInfo.ChoiceList[0].SendToID;
						DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
						// The current call returns without routing; the reloaded display may call
						// DoRuleRoute again for the next rule.
						if (PreProcRuleInfo.ChoiceList[0].DestinationType == WorkflowDestinationType.Rule)
						{
							//Set the new rule ID, then reload the rule so the user can see it
							await ctlWF.SetNewRuleIDForCurrentItemAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, RuleID);
							await DisplayRuleApprovalItems(AutoRouteIfPossible: true); //Set the new rule ID and display it.
							return;
						}
                        // An approval whose lookup lands in a folder is sent as ApproveAndFile; a
                        // reject or a file action is sent as requested. The change sticks for any
                        // later route attempt from this page.
                        if (PreProcRuleInfo.ChoiceList[0].DestinationType == WorkflowDestinationType.Folder &&
                            ActionTypeRequestedOnLoad == WorkflowActionType.ApproveStep)
                        {
                            ActionTypeRequestedOnLoad = WorkflowActionType.ApproveAndFile;
						}
						break;
					case WorkflowStepType.StaticUser:
						//Single destination, so no need to let the user pick
						DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
						ToID = PreProcRuleInfo.ChoiceList[0].SendToID.ToString();
						if (DestType == WorkflowDestinationType.Rule)
						{
							RuleID = PreProcRuleInfo.ChoiceList[0].SendToID;
							//Set the new rule ID, then reload the rule so the user can see it
							await ctlWF.SetNewRuleIDForCurrentItemAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, RuleID);
							await DisplayRuleApprovalItems(AutoRouteIfPossible: true); //Set the new rule ID and display it.
							return;
						}
						break;
					case WorkflowStepType.Choice:
						// Reads the picked choice by index from the list the picker was given in
						// DisplayRuleApprovalItems.
						WorkflowUserChoiceViewModel item = ((List<WorkflowUserChoiceViewModel>)pkUserPickList.ItemsSource)[pkUserPickList.SelectedIndex];
						if (item.DestinationType == WorkflowDestinationType.Rule)
						{
							RuleID = item.SendToID;
							await ctlWF.SetNewRuleIDForCurrentItemAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, RuleID);
							await DisplayRuleApprovalItems(AutoRouteIfPossible: true); //Set the new rule ID and display it.
							return;
						}
						else
						{
							DestType = item.DestinationType;
							ToID = item.SendToID.ToString();
						}
						break;
					case WorkflowStepType.StaticValue:
						DestType = PreProcRuleInfo.ChoiceList[0].DestinationType;
						ToID = PreProcRuleInfo.ChoiceList[0].SendToID.ToString();
						// Empty or whitespace input is sent as "".
						string InputText = txtRuleUserInput.Text;
						if (string.IsNullOrWhiteSpace(InputText))
						{
							InputText = "";
						}
						// The server evaluates the typed value; a nonzero result is a rule to move
						// to, while 0 keeps the first choice's destination and routes now.
						RuleID = await ctlWF.EvaluateValueForRuleOnMoveAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, InputText);
						if (RuleID != 0)
						{
							await ctlWF.SetNewRuleIDForCurrentItemAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, RuleID);
							await DisplayRuleApprovalItems(AutoRouteIfPossible: true); //Set the new rule ID and display it.
							return;
						}
						break;
					default:
						// Caught below and shown as an alert, so nothing is routed.
						throw new Exception("Unknown Workflow Step Type.");
				}
				//Save Notes first
				await ctlWF.SetRemarksAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowViewMdl.WorkFlowID, Notes);
				// Remarks are saved before routing, so the note stays stored even when the route
				// call returns false or throws.
				if (await ctlWF.ProcessRouteRuleAsync(App.ServerURL, App.Token, GetCancellationToken, SelectedWFItem.WorkFlowID, ToID, DestType, ActionTypeRequestedOnLoad, TraceActionRequestedOnLoad))
				{

					await DisplayAlert(App.NameOfApp, "Document routed.", "Ok");
					// Subscribers to "WorkflowItemProcessed" from this page type receive the item
					// before the modal closes.
					MessagingCenter.Send<WorkflowProcessRouteItem, WorkflowModel>(this, "WorkflowItemProcessed", WorkFlowViewMdl);

					await Navigation.PopModalAsync();
				}
				else
				{
					await DisplayAlert(App.NameOfApp, "Document NOT routed.", "Ok");
				}
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
		}

		/// <summary>
		/// Shows the heading text in an alert.
		/// </summary>
		private async void lblShowFullTitle_Tapped(object sender, EventArgs e)
		{
			try
			{
				await DisplayAlert(App.NameOfApp, lblMain.Text, "Ok");
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
		}

		/// <summary>
		/// Dims the page and shows the tap-out overlay while the send-to list loads, then opens a
		/// search view in a modal page. The finally block restores the page once the modal is
		/// pushed, not when it closes, and a cancel from the overlay ends quietly.
		/// </summary>
		private async void btnManualPickTo_Clicked(object sender, EventArgs e)
		{
			try
			{
				grdMain.Opacity = 0.3;
				ViewTapOut.TapOutMessage = "Loading";
				ViewTapOut.IsVisible = true;

				ContentPage PopupPage = new ContentPage();
				ToItemSearchView viewPickToItem;
				viewPickToItem = new ToItemSearchView(IsRule: false);
				// A selection only records the destination and updates the label; routing still
				// waits for the route button.
				viewPickToItem.ToItemSelected += () =>
				{
					object ToItemSelectedObj = viewPickToItem.GetSelectedItem();
					if (ToItemSelectedObj != null)
					{
						SetupPickedManualRoute(ToItemSelectedObj as WorkflowSendToViewModel);
					}
				};
				// Same JSON round trip as the choice list, turning send-to models into
				// WorkflowSendToViewModel items for the search view.
				string JsonStr = JsonConvert.SerializeObject(await new clsWorkflow().GetSendToListAsync(App.ServerURL, App.Token, GetCancellationToken));
				viewPickToItem.SendToSourceList = (List<WorkflowSendToViewModel>)JsonConvert.DeserializeObject(JsonStr, typeof(List<WorkflowSendToViewModel>));
				PopupPage.Content = viewPickToItem;
				await Navigation.PushModalAsync(PopupPage);
			}
			catch (OperationCanceledException)
			{
				//Do nothing
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
			finally
			{
				grdMain.Opacity = 1;
				ViewTapOut.IsVisible = false;
			}
		}
		#endregion

		#region CancelTokenSource
		/// <summary>
		/// Each read creates a new source and replaces the stored one, so only the latest token can
		/// be cancelled. For example, the constructor's trace, rule-list and step calls each read
		/// it, and after the third read only the third token is reachable.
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
		/// Cancels the stored source; any error from cancelling is ignored.
		/// </summary>
		private void ViewTapOut_TapOutRequested()
		{
			try
			{
				if (CancelTokenSource != null)
				{
					CancelTokenSource.Cancel();
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		/// <summary>
		/// Occurs when the route user/group is manually selected from the list
		/// </summary>
		private void SetupPickedManualRoute(WorkflowSendToViewModel SelectedSendToViewMdl)
		{
			// Kept for DoManualRoute; the label shows the user or group name.
			SelectedSendToMdl = SelectedSendToViewMdl;
			lblDestination.Text = $"Manual route to: {SelectedSendToViewMdl.UserGroupName}";
		}

		/// <summary>
		/// Loads the workflow rules.
		/// </summary>
        async System.Threading.Tasks.Task LoadWorkflowRules()
		{
			try
			{
				// Fills WorkflowRuleModels; since the constructor does not await this, a failure
				// alert can appear after the page is already shown.
				WorkflowRuleModels = await new clsWorkflow().GetRulesAsync(App.ServerURL, App.Token, GetCancellationToken);
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
		}

		/// <summary>
		/// The item's RuleID chooses the path; both route methods catch and show their own errors.
		/// </summary>
		private async void btnRoute_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (WorkFlowViewMdl.RuleID > 0)
				{ //Do Rule route
					DoRuleRoute();
				}
				else
				{ // Do manual route
					DoManualRoute();
				}
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
		}

		/// <summary>
		/// Routes manually 
		/// </summary>
		async void DoManualRoute()
		{
			try
			{
				// ApproveAndFile, ApproveFileAndLock and RejectAndFile never ask for a destination;
				// they always send to folder ID 0. A destination picked earlier is overwritten.
				if (ActionTypeRequestedOnLoad == WorkflowActionType.ApproveAndFile || ActionTypeRequestedOnLoad == WorkflowActionType.ApproveFileAndLock || ActionTypeRequestedOnLoad == WorkflowActionType.RejectAndFile)
				{
					SelectedSendToMdl = new WorkflowSendToViewModel() { ID = 0, Type = WorkflowDestinationType.Folder };
				}
				else
				{
					if (SelectedSendToMdl == null)
					{
						await DisplayAlert(App.NameOfApp, "Please pick a destination.", "Ok");
						return;
					}
				}
				//Check if Reject has a note before processing it.
				if ((ActionTypeRequestedOnLoad.ToString().ToLower().TrimStart().StartsWith("reject")) && (string.IsNullOrWhiteSpace(Notes.Trim())))
				{
					await DisplayAlert(App.NameOfApp, "Note is required on a reject.", "Ok");
					return;
				}
				var ctlWF = new clsWorkflow();
				//IF the item is approved to a folder, then it should be converted to an approve and file action.
				if (ActionTypeRequestedOnLoad == WorkflowActionType.ApproveStep && SelectedSendToMdl.Type == WorkflowDestinationType.Folder)
				{
					// On this path a folder approval becomes ApproveAndFileNew, whereas the rule
					// path uses ApproveAndFile; the switch persists for later attempts from this
					// page.
					ActionTypeRequestedOnLoad = WorkflowActionType.ApproveAndFileNew;
				}
				//Save Notes first
				await ctlWF.SetRemarksAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowViewMdl.WorkFlowID, Notes);
				// Sends the picked ID and type with the possibly switched action; unlike the rule
				// path, success closes the page without an alert.
				if (await ctlWF.ProcessRouteManualAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowViewMdl.WorkFlowID, SelectedSendToMdl.ID, SelectedSendToMdl.Type, ActionTypeRequestedOnLoad, TraceActionRequestedOnLoad))
				{
					MessagingCenter.Send<WorkflowProcessRouteItem, WorkflowModel>(this, "WorkflowItemProcessed", WorkFlowViewMdl);

					await Navigation.PopModalAsync();
				}
				else
				{
					await DisplayAlert(App.NameOfApp, "Failed to route item.", "Ok");
				}
			}
			catch (Exception MsgErr)
			{
				await DisplayAlert(App.NameOfApp, MsgErr.Message, "Ok");
			}
		}

		private async void btnCancel_Clicked(object sender, EventArgs e)
		{
			await Navigation.PopModalAsync();
		}

		/// <summary>
		/// The getter returns the box text trimmed, or "" for null or whitespace; the setter writes
		/// the value as given.
		/// </summary>
		private string Notes
		{
			get
			{
				if (string.IsNullOrWhiteSpace(txtNotes.Text))
					return "";
				else
					return txtNotes.Text.Trim();
			}
			set
			{
				txtNotes.Text = value;
			}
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
		/// Opens a full-screen editor seeded with the current note. The flag stops a repeated
		/// TextCompleted from saving twice or popping two modals. A completed edit is saved to the
		/// server right away, apart from the save done before routing.
		/// </summary>
		private void ShowNoteEditor()
		{
			SharedUI.EditorPage FullScreenEditorPage = new SharedUI.EditorPage();
			FullScreenEditorPage.NoteText = this.Notes;
			bool AlreadyHandledTextCompleteEvent = false;
			FullScreenEditorPage.TextCompleted += async () =>
			{
				if (AlreadyHandledTextCompleteEvent == false)
				{
					try
					{
						AlreadyHandledTextCompleteEvent = true;
						this.Notes = FullScreenEditorPage.NoteText;
						var ctlWF = new clsWorkflow();
						await ctlWF.SetRemarksAsync(App.ServerURL, App.Token, GetCancellationToken, WorkFlowViewMdl.WorkFlowID, Notes);
						var TraceSource = lstNotesTrace.ItemsSource as List<TraceViewModel>;
						int TraceCount = 0;
						if (TraceSource != null)
						{
							TraceCount = TraceSource.Count;
						}
						await Navigation.PopModalAsync();
					}
					catch (Exception)
					{
					}
				}
			};
			Navigation.PushModalAsync(FullScreenEditorPage);
		}

		/// <summary>
		/// Loads the send-to list into ManualToList, ignoring any failure.
		/// </summary>
		async void LoadManualWFItemPage()
		{
			try
			{
				ManualToList = await new clsWorkflow().GetSendToListAsync(App.ServerURL, App.Token, GetCancellationToken);
			}
			catch (Exception)
			{
			}
		}

		void Reject_Clicked(object sender, EventArgs e)
		{

		}
	}
}
