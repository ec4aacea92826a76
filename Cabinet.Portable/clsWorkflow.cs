/*
 * Wraps the server's workflow calls: reading the inbox, items, rules and send-to targets; changing
 * an item's state; evaluating typed values against rules; and routing items. Each method is one
 * forward to clsCabinetCommon.PostAsync under "Workflow". Methods typed as a plain Task hide the
 * object PostAsync answers, and the rest return the answer as their declared type. The enum types
 * come from Cabinet.Portable.Enumerations and from the static import of
 * Models.Workflow.Enumerations.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models.Workflow;
using static Cabinet.Portable.Models.Workflow.Enumerations;

namespace Cabinet.Portable
{
    public class clsWorkflow
    {
        /// <summary>The user's inbox, group items included.</summary>
        public Task<List<WorkflowModel>> GetWorkFlowItemsAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<WorkflowModel>>(url, token, ct, "Workflow", "GetWorkFlowItems", new { });

        /// <summary>
        /// This reads one item by WorkFlowID, the same ID that the hold, trace, remarks and move
        /// methods below take.
        /// </summary>
        public Task<WorkflowModel> GetWorkFlowItemInfoAsync(string url, string token, CancellationToken ct, int WorkFlowID)
            => clsCabinetCommon.PostAsync<WorkflowModel>(url, token, ct, "Workflow", "GetWorkFlowItemInfo", new { WorkFlowID });

        /// <summary>Claims the item for the user.</summary>
        public Task SetFirstTouchAsync(string url, string token, CancellationToken ct, int WorkFlowID)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Workflow", "SetFirstTouch", new { WorkFlowID });

        /// <summary>
        /// PutOnHold is sent as given, so one method serves both directions. The server's bool
        /// answer is returned unchanged.
        /// </summary>
        public Task<bool> SetHoldStatusAsync(string url, string token, CancellationToken ct, int WorkFlowID, bool PutOnHold)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Workflow", "SetHoldStatus", new { WorkFlowID, PutOnHold });

        /// <summary>The trace as JSON text (the server answers a JSON string whose content is a JSON array).</summary>
        public Task<string> GetTraceAsync(string url, string token, CancellationToken ct, int WorkFlowID)
            => clsCabinetCommon.PostAsync<string>(url, token, ct, "Workflow", "GetTrace", new { WorkFlowID });

        /// <summary>
        /// Remarks is sent exactly as given, and the plain Task type drops the server's answer.
        /// </summary>
        public Task SetRemarksAsync(string url, string token, CancellationToken ct, int WorkFlowID, string Remarks)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Workflow", "SetRemarks", new { WorkFlowID, Remarks });

        /// <summary>
        /// GetSendToListAsync and GetRulesAsync send an empty body, so these requests carry nothing
        /// beyond the token.
        /// </summary>
        public Task<List<WorkflowSendToModel>> GetSendToListAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<WorkflowSendToModel>>(url, token, ct, "Workflow", "GetSendToList", new { });

        public Task<List<WorkflowRuleModel>> GetRulesAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<WorkflowRuleModel>>(url, token, ct, "Workflow", "GetRules", new { });

        /// <summary>The current step: of rule <paramref name="ID"/> for a new route, or of item <paramref name="ID"/> when an ActionType is given.</summary>
        public Task<PreProcessRouteRuleModel> PreProcessRouteRuleAsync(string url, string token, CancellationToken ct, int ID, WorkflowActionType ActionType = default)
            => clsCabinetCommon.PostAsync<PreProcessRouteRuleModel>(url, token, ct, "Workflow", "PreProcessRouteRule", new { ID, ActionType });

        /// <summary>
        /// Sends WorkFlowID and RuleID together. As a plain Task it reports only completion.
        /// </summary>
        public Task SetNewRuleIDForCurrentItemAsync(string url, string token, CancellationToken ct, int WorkFlowID, int RuleID)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Workflow", "SetNewRuleIDForCurrentItem", new { WorkFlowID, RuleID });

        /// <summary>The next RuleID for the typed value, 0 = none.</summary>
        public Task<int> EvaluateValueForRuleOnMoveAsync(string url, string token, CancellationToken ct, int WorkFlowID, string Value)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Workflow", "EvaluateValueForRuleOnMove", new { WorkFlowID, Value });

        /// <summary>
        /// EvaluateValueForRuleOnMoveAsync identifies the item by WorkFlowID; this method instead
        /// sends RuleID with CabinetID, FolderID and DocumentID. Both return an int.
        /// </summary>
        public Task<int> EvaluateValueForRuleOnStartAsync(string url, string token, CancellationToken ct, int RuleID, int CabinetID, int FolderID, int DocumentID, string Value)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Workflow", "EvaluateValueForRuleOnStart", new { RuleID, CabinetID, FolderID, DocumentID, Value });

        /// <summary>
        /// ProcessRouteRuleAsync and ProcessRouteManualAsync post the same body member names. This
        /// one types ToID as string and the manual one as int, so that member carries text in one
        /// call and a number in the other.
        /// </summary>
        public Task<bool> ProcessRouteRuleAsync(string url, string token, CancellationToken ct, int WorkFlowID, string ToID, WorkflowDestinationType DestinationType, WorkflowActionType ActionType, TraceAction TraceAction)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Workflow", "ProcessRouteRule", new { WorkFlowID, ToID, DestinationType, ActionType, TraceAction });

        public Task<bool> ProcessRouteManualAsync(string url, string token, CancellationToken ct, int WorkFlowID, int ToID, WorkflowDestinationType DestinationType, WorkflowActionType ActionType, TraceAction TraceAction)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Workflow", "ProcessRouteManual", new { WorkFlowID, ToID, DestinationType, ActionType, TraceAction });

        /// <summary>ItemType "folder" or "document".</summary>
        public Task RouteViaUserOrGroupAsync(string url, string token, CancellationToken ct, int CabinetID, int ItemID, string ItemType, int SendToID, bool IsGroup, string Notes, bool IsPrivateRoute)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Workflow", "RouteViaUserOrGroup", new { CabinetID, ItemID, ItemType, SendToID, IsGroup, Notes, IsPrivateRoute });

        /// <summary>
        /// Follows RouteViaUserOrGroupAsync, but sends RuleID, DestinationType and a string ToID in
        /// place of SendToID and IsGroup.
        /// </summary>
        public Task RouteViaRuleAsync(string url, string token, CancellationToken ct, int CabinetID, int ItemID, string ItemType, int RuleID, WorkflowDestinationType DestinationType, string ToID, string Notes, bool IsPrivateRoute)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Workflow", "RouteViaRule", new { CabinetID, ItemID, ItemType, RuleID, DestinationType, ToID, Notes, IsPrivateRoute });
    }
}
