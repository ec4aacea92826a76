// Stand-in for the document-management server: the workflow calls (/api/Workflow/*) — the inbox, claiming, hold,
// remarks and trace, the send-to list and rules, rule steps, and routing (start, move on, file).
using Cabinet.Portable.Models;
using Cabinet.Portable.Models.Workflow;
using Cabinet.Portable.Models.Workflow.Common;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using ItemStatus = Cabinet.Portable.Models.Enumerations.Status;
using TraceAction = Cabinet.Portable.Enumerations.TraceAction;
using WfStatus = Cabinet.Portable.Enumerations.Status;
using WorkFlowType = Cabinet.Portable.Models.Workflow.Enumerations.WorkFlowType;
using WorkflowActionType = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowActionType;
using WorkflowDestinationType = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowDestinationType;
using WorkflowStepType = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowStepType;

namespace CabinetServer;

public static partial class ServerHost
{
    /// <summary>Send-to entries with a fixed meaning: back to who started the route, and filing where the item is.</summary>
    const string OriginatorName = "Originator", FileToSafeName = "File To Safe";

    static partial void MapWorkflow(WebApplication app, ServerState state)
    {
        app.Api(state, "Workflow", "GetWorkFlowItems", call =>
            state.WorkflowItems.Where(i => !i.Finished && state.InInbox(i, call.User.UserID))
                .OrderByDescending(i => i.Trace.Count > 0 ? i.Trace[0].CreateDateTime : DateTime.MinValue)
                .Select(i => state.ToModel(i)).ToList());

        app.Api(state, "Workflow", "GetWorkFlowItemInfo", call => state.ToModel(state.FindWorkflowItem(call.Arg<int>("WorkFlowID"))));

        app.Api(state, "Workflow", "SetFirstTouch", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            state.TakeItem(item, call.User);
            if (item.Status == WfStatus.Available || item.Status == WfStatus.New)
                item.Status = WfStatus.InProcess;
            return true;
        });

        app.Api(state, "Workflow", "SetHoldStatus", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            var putOnHold = call.Arg<bool>("PutOnHold");
            state.TakeItem(item, call.User);
            if (putOnHold == (item.Status == WfStatus.OnHold))
                return false;
            item.Status = putOnHold ? WfStatus.OnHold : WfStatus.InProcess;
            state.AddTrace(item, call.User, putOnHold ? "Put on hold" : "Released", state.HolderName(item), "");
            return true;
        });

        app.Api(state, "Workflow", "GetTrace", call => JsonConvert.SerializeObject(state.FindWorkflowItem(call.Arg<int>("WorkFlowID")).Trace));

        app.Api(state, "Workflow", "SetRemarks", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            state.TakeItem(item, call.User);
            item.Remarks = call.Arg<string>("Remarks") ?? "";
            return true;
        });

        app.Api(state, "Workflow", "GetSendToList", call =>
        {
            var list = state.Users.OrderBy(u => u.UserName)
                .Select(u => new WorkflowSendToModel { ID = u.UserID, Type = WorkflowDestinationType.User, UserGroupName = u.UserName }).ToList();
            list.AddRange(state.Groups.OrderBy(g => g.Name)
                .Select(g => new WorkflowSendToModel { ID = g.GroupID, Type = WorkflowDestinationType.Group, UserGroupName = g.Name }));
            list.Add(new WorkflowSendToModel { ID = 0, Type = WorkflowDestinationType.User, UserGroupName = OriginatorName });
            list.Add(new WorkflowSendToModel { ID = 0, Type = WorkflowDestinationType.Folder, UserGroupName = FileToSafeName });
            return list;
        });

        app.Api(state, "Workflow", "GetRules", call => state.Rules.OrderBy(r => r.Name).Select(r => new WorkflowRuleModel { RuleID = r.RuleID, Name = r.Name }).ToList());

        // ID is an inbox item's WorkFlowID (with the action its holder chose) or, for a new route, a RuleID.
        app.Api(state, "Workflow", "PreProcessRouteRule", call =>
        {
            var id = call.Arg<int>("ID");
            var item = state.WorkflowItems.FirstOrDefault(i => i.WorkFlowID == id);
            if (item == null)
                return state.Describe(state.FindWorkflowRule(id), 0, null, WorkflowActionType.Approve);
            if (item.RuleID <= 0)
                throw new ApiException(400, "This item is not routed by a rule.");
            return state.Describe(state.FindWorkflowRule(item.RuleID), item.StepIndex, item, call.Arg<WorkflowActionType>("ActionType"));
        });

        app.Api(state, "Workflow", "SetNewRuleIDForCurrentItem", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            state.TakeItem(item, call.User);
            item.RuleID = state.FindWorkflowRule(call.Arg<int>("RuleID")).RuleID;
            item.StepIndex = 0;
            return true;
        });

        app.Api(state, "Workflow", "EvaluateValueForRuleOnMove", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            var rule = state.FindWorkflowRule(item.RuleID);
            return item.StepIndex < rule.Steps.Count ? Evaluate(rule.Steps[item.StepIndex], call.Arg<string>("Value")) : 0;
        });

        app.Api(state, "Workflow", "EvaluateValueForRuleOnStart", call =>
        {
            var rule = state.FindWorkflowRule(call.Arg<int>("RuleID"));
            return rule.Steps.Count > 0 ? Evaluate(rule.Steps[0], call.Arg<string>("Value")) : 0;
        });

        app.Api(state, "Workflow", "ProcessRouteRule", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            state.TakeItem(item, call.User);
            if (item.RuleID <= 0)
                throw new ApiException(400, "This item is not routed by a rule.");
            var action = call.Arg<WorkflowActionType>("ActionType");
            var (type, id) = state.ResolveRuleDestination(item, state.FindWorkflowRule(item.RuleID), item.StepIndex,
                call.Arg<WorkflowDestinationType>("DestinationType"), call.Arg<string>("ToID"), action);
            // A rejection returns to the originator, who then takes the same step again.
            item.StepIndex = action == WorkflowActionType.Reject ? Math.Max(0, item.StepIndex - 1) : item.StepIndex + 1;
            state.Move(item, call.User, type, id, action, call.Arg<TraceAction>("TraceAction"));
            return true;
        });

        app.Api(state, "Workflow", "ProcessRouteManual", call =>
        {
            var item = state.FindWorkflowItem(call.Arg<int>("WorkFlowID"));
            state.TakeItem(item, call.User);
            var type = call.Arg<WorkflowDestinationType>("DestinationType");
            var id = call.Arg<int>("ToID");
            if (type == WorkflowDestinationType.User && id == 0)
                id = item.OriginatorID;
            if (type == WorkflowDestinationType.Rule)
                throw new ApiException(400, "Pick a user or a group.");
            state.Move(item, call.User, type, id, call.Arg<WorkflowActionType>("ActionType"), call.Arg<TraceAction>("TraceAction"));
            return true;
        });

        app.Api(state, "Workflow", "RouteViaUserOrGroup", call =>
        {
            var isGroup = call.Arg<bool>("IsGroup");
            var to = call.Arg<int>("SendToID");
            if (isGroup ? state.Groups.All(g => g.GroupID != to) : state.Users.All(u => u.UserID != to))
                throw new ApiException(400, "Pick a user or a group.");
            var item = state.StartRoute(call, 0);
            state.BeginRoute(item);
            state.Move(item, call.User, isGroup ? WorkflowDestinationType.Group : WorkflowDestinationType.User, to, null, TraceAction.Routed);
            return true;
        });

        app.Api(state, "Workflow", "RouteViaRule", call =>
        {
            var rule = state.FindWorkflowRule(call.Arg<int>("RuleID"));
            var item = state.StartRoute(call, rule.RuleID);
            var (type, id) = state.ResolveRuleDestination(item, rule, 0,
                call.Arg<WorkflowDestinationType>("DestinationType"), call.Arg<string>("ToID"), WorkflowActionType.Approve);
            item.StepIndex = 1;
            state.BeginRoute(item);
            state.Move(item, call.User, type, id, null, TraceAction.Routed);
            return true;
        });
    }

    /// <summary>The next rule for a typed value, 0 when none applies.</summary>
    static int Evaluate(WorkflowStep step, string value)
    {
        value = (value ?? "").Trim();
        foreach (var v in step.Values)
        {
            if (v.Over.HasValue)
            {
                if (decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var n) && n > v.Over.Value)
                    return v.RuleID;
            }
            else if (string.Equals(v.Value?.Trim(), value, StringComparison.OrdinalIgnoreCase))
                return v.RuleID;
        }
        return 0;
    }
}

public partial class ServerState
{
    public WorkflowItem FindWorkflowItem(int id) => WorkflowItems.FirstOrDefault(i => i.WorkFlowID == id)
        ?? throw new ApiException(404, "The workflow item does not exist.");

    public WorkflowRule FindWorkflowRule(int id) => Rules.FirstOrDefault(r => r.RuleID == id)
        ?? throw new ApiException(404, "The rule does not exist.");

    WorkflowGroup FindWorkflowGroup(int id) => Groups.FirstOrDefault(g => g.GroupID == id);

    public bool InInbox(WorkflowItem item, int userID) => item.IsGroup ? FindWorkflowGroup(item.ToID)?.Members.Contains(userID) == true : item.ToID == userID;

    public string HolderName(WorkflowItem item) => item.IsGroup ? FindWorkflowGroup(item.ToID)?.Name ?? "" : UserNameOf(item.ToID);

    /// <summary>Makes the item the caller's: claims it from its group, or checks it is already theirs.</summary>
    public void TakeItem(WorkflowItem item, UserRecord user)
    {
        if (item.Finished)
            throw new ApiException(409, "This item has already been filed.");
        if (item.IsGroup)
        {
            if (FindWorkflowGroup(item.ToID)?.Members.Contains(user.UserID) != true)
                throw new ApiException(403, "This item is not in your inbox.");
            item.IsGroup = false;
            item.ToID = user.UserID;
        }
        else if (item.ToID != user.UserID)
            throw new ApiException(409, $"This item has already been claimed by user {UserNameOf(item.ToID)}.");
    }

    public WorkflowModel ToModel(WorkflowItem item)
    {
        var model = new WorkflowModel
        {
            WorkFlowID = item.WorkFlowID,
            Type = item.Type,
            CabinetID = item.CabinetID,
            FolderID = item.FolderID,
            DocumentID = item.DocumentID,
            Status = item.Status,
            StatusValue = StatusText(item.Status),
            FromUserName = UserNameOf(item.FromUserID),
            ToID = item.ToID,
            ToUserName = HolderName(item),
            IsGroup = item.IsGroup,
            CurrentUserName = HolderName(item),
            RuleID = item.RuleID,
            Extension = "",
        };
        if (item.Type == WorkFlowType.Document)
        {
            var doc = WorkflowDocument(item.CabinetID, item.DocumentID);
            model.Title = doc.Title;
            model.Extension = TrimExtension(doc.Extension);
            model.IsCheckedOut = doc.StatusID == (int)ItemStatus.CheckedOut;
        }
        else
            model.Title = DefaultFolderName(WorkflowFolder(item.CabinetID, item.FolderID));
        return model;
    }

    static string StatusText(WfStatus status) => status switch
    {
        WfStatus.New => "New",
        WfStatus.Available => "Available",
        WfStatus.InProcess => "In-Process",
        WfStatus.OnHold => "On Hold",
        WfStatus.Rejected => "Rejected",
        _ => "Complete",
    };

    /// <summary>What the rule's step asks of the user: for a new route (item null) or for the holder's action.
    /// A rejection goes back to the originator; a filing action, or a rule whose steps are used up, files the item.</summary>
    public PreProcessRouteRuleModel Describe(WorkflowRule rule, int stepIndex, WorkflowItem item, WorkflowActionType action)
    {
        if (item != null && action == WorkflowActionType.Reject)
            return new PreProcessRouteRuleModel
            {
                StepType = WorkflowStepType.StaticUser,
                Label = $"Return to {UserNameOf(item.OriginatorID)}",
                ChoiceList = { new WorkflowUserChoice { SendToID = item.OriginatorID, DestinationType = WorkflowDestinationType.User, DisplayValue = UserNameOf(item.OriginatorID) } },
            };
        if ((item != null && IsFiling(action)) || stepIndex >= rule.Steps.Count)
        {
            var folderID = FilingFolder(rule, stepIndex, item);
            return new PreProcessRouteRuleModel
            {
                StepType = WorkflowStepType.LookupStrategy,
                Label = $"File in {DestinationName(WorkflowDestinationType.Folder, folderID, item)}",
                ChoiceList = { new WorkflowUserChoice { SendToID = folderID, DestinationType = WorkflowDestinationType.Folder, DisplayValue = DestinationName(WorkflowDestinationType.Folder, folderID, item) } },
            };
        }
        var step = rule.Steps[stepIndex];
        var choices = step.Choices.Select(c => new WorkflowUserChoice
        {
            SendToID = c.SendToID,
            DestinationType = c.DestinationType,
            IsAutoPopulated = step.IsAutoPopulated,
            DisplayValue = string.IsNullOrEmpty(c.DisplayValue) ? DestinationName(c.DestinationType, c.SendToID, item) : c.DisplayValue,
        }).ToList();
        var label = step.Label;
        if (string.IsNullOrEmpty(label) && choices.Count > 0)
            label = (choices[0].DestinationType == WorkflowDestinationType.Rule ? "Continue with rule " : choices[0].DestinationType == WorkflowDestinationType.Folder ? "File in " : "Route to ")
                + choices[0].DisplayValue;
        return new PreProcessRouteRuleModel { StepType = step.StepType, Label = label, ChoiceList = choices };
    }

    static bool IsFiling(WorkflowActionType action) => action is WorkflowActionType.ApproveAndFile or WorkflowActionType.RejectAndFile
        or WorkflowActionType.ApproveFileAndLock or WorkflowActionType.ApproveAndFileNew;

    /// <summary>The folder a rule files into at this point: the step's own folder, else the rule's, else 0 (where the item is).</summary>
    int FilingFolder(WorkflowRule rule, int stepIndex, WorkflowItem item)
    {
        if (stepIndex < rule.Steps.Count && rule.Steps[stepIndex].Choices.FirstOrDefault() is { DestinationType: WorkflowDestinationType.Folder } c)
            return c.SendToID;
        return rule.FilingFolderID;
    }

    string DestinationName(WorkflowDestinationType type, int id, WorkflowItem item) => type switch
    {
        WorkflowDestinationType.User => UserNameOf(id),
        WorkflowDestinationType.Group => FindWorkflowGroup(id)?.Name ?? "",
        WorkflowDestinationType.Rule => Rules.FirstOrDefault(r => r.RuleID == id)?.Name ?? "",
        _ => FindFolder(item?.CabinetID ?? 0, id > 0 ? id : item?.FolderID ?? 0) is { } f ? DefaultFolderName(f) : "its folder",
    };

    /// <summary>The destination a rule step gives for the destination and ToID the app sends back (ToID "0": the
    /// server looks it up; a typed value: the step's own destination).</summary>
    public (WorkflowDestinationType, int) ResolveRuleDestination(WorkflowItem item, WorkflowRule rule, int stepIndex, WorkflowDestinationType type, string toID, WorkflowActionType action)
    {
        var described = Describe(rule, stepIndex, item, action);
        int.TryParse(toID, out var id);
        if (type == WorkflowDestinationType.Rule)
            throw new ApiException(400, "A rule step that leads to another rule is run before routing.");
        var match = described.ChoiceList.FirstOrDefault(c => c.DestinationType == type && c.SendToID == id)
            ?? (described.StepType != WorkflowStepType.Choice ? described.ChoiceList.FirstOrDefault(c => c.DestinationType == type) : null);
        if (match == null)
            throw new ApiException(400, "The destination is not one the rule offers.");
        if (type == WorkflowDestinationType.Folder && match.SendToID > 0 && FindFolder(item.CabinetID, match.SendToID) == null)
            throw new ApiException(400, $"The rule {rule.Name} files into a folder of another cabinet.");
        return (type, match.SendToID);
    }

    /// <summary>A new item for the folder or document named by the call (CabinetID, ItemID, ItemType, Notes,
    /// IsPrivateRoute); its StatusID becomes private 3 / public 4.</summary>
    public WorkflowItem StartRoute(Call call, int ruleID)
    {
        var cabinetID = call.Arg<int>("CabinetID");
        var itemID = call.Arg<int>("ItemID");
        var isPrivate = call.Arg<bool>("IsPrivateRoute");
        var item = new WorkflowItem
        {
            WorkFlowID = Math.Max(1001, NextId(WorkflowItems.Select(i => i.WorkFlowID))),
            CabinetID = cabinetID,
            OriginatorID = call.User.UserID,
            RuleID = ruleID,
            Remarks = call.Arg<string>("Notes") ?? "",
            IsPrivateRoute = isPrivate,
        };
        switch ((call.Arg<string>("ItemType") ?? "").ToLowerInvariant())
        {
            case "folder":
                WorkflowFolder(cabinetID, itemID);
                item.Type = WorkFlowType.Folder;
                item.FolderID = itemID;
                break;
            case "document":
                item.Type = WorkFlowType.Document;
                item.FolderID = WorkflowDocument(cabinetID, itemID).FolderID;
                item.DocumentID = itemID;
                break;
            default:
                throw new ApiException(400, "ItemType must be folder or document.");
        }
        return item;
    }

    /// <summary>Puts a new item on its route: listed, and its folder or document marked private 3 / public 4
    /// (a checked-out document or a locked folder keeps that).</summary>
    public void BeginRoute(WorkflowItem item)
    {
        var status = (int)(item.IsPrivateRoute ? ItemStatus.Private : ItemStatus.Public);
        if (item.Type == WorkFlowType.Document)
        {
            var doc = WorkflowDocument(item.CabinetID, item.DocumentID);
            if (doc.StatusID != (int)ItemStatus.CheckedOut)
                doc.StatusID = status;
        }
        else if (WorkflowFolder(item.CabinetID, item.FolderID) is { StatusID: not (int)ItemStatus.Locked } folder)
            folder.StatusID = status;
        WorkflowItems.Add(item);
    }

    /// <summary>Moves the item on: to a user's or a group's inbox, or files it (a folder destination or a filing
    /// action), and writes the trace with the holder's remarks. <paramref name="action"/> null = a route start.</summary>
    public void Move(WorkflowItem item, UserRecord by, WorkflowDestinationType type, int id, WorkflowActionType? action, TraceAction traceAction)
    {
        var actionName = action switch
        {
            null => "Routed",
            WorkflowActionType.Approve => traceAction == TraceAction.Forwarded ? "Forwarded" : "Approved",
            WorkflowActionType.Reject => "Rejected",
            WorkflowActionType.RejectAndFile => "Rejected and filed",
            WorkflowActionType.ApproveFileAndLock => "Approved, filed and locked",
            _ => "Approved and filed",
        };
        if (type == WorkflowDestinationType.Folder || (action.HasValue && IsFiling(action.Value)))
        {
            var folderName = FileItem(item, by, type == WorkflowDestinationType.Folder ? id : 0, action == WorkflowActionType.ApproveFileAndLock);
            item.Finished = true;
            item.Status = WfStatus.Complete;
            item.FromUserID = by.UserID;
            AddTrace(item, by, action == null ? "Routed and filed" : actionName, folderName, item.Remarks);
        }
        else
        {
            if (type == WorkflowDestinationType.Group ? FindWorkflowGroup(id) == null : Users.All(u => u.UserID != id))
                throw new ApiException(400, "Pick a user or a group.");
            item.ToID = id;
            item.IsGroup = type == WorkflowDestinationType.Group;
            item.FromUserID = by.UserID;
            item.Status = action == WorkflowActionType.Reject ? WfStatus.Rejected : WfStatus.Available;
            AddTrace(item, by, actionName, HolderName(item), item.Remarks);
        }
        item.Remarks = "";
    }

    /// <summary>Files the item: a document goes into folder <paramref name="folderID"/> (0 = stays where it is);
    /// the route's status leaves the folder or document (locked when asked). Returns the folder's name.</summary>
    string FileItem(WorkflowItem item, UserRecord by, int folderID, bool lockIt)
    {
        if (item.Type == WorkFlowType.Document)
        {
            var doc = WorkflowDocument(item.CabinetID, item.DocumentID);
            if (folderID > 0)
            {
                WorkflowFolder(item.CabinetID, folderID);
                doc.FolderID = folderID;
                item.FolderID = folderID;
            }
            if (doc.StatusID != (int)ItemStatus.CheckedOut)
                doc.StatusID = (int)(lockIt ? ItemStatus.Locked : ItemStatus.CheckedIn);
            return DefaultFolderName(WorkflowFolder(item.CabinetID, item.FolderID));
        }
        var folder = WorkflowFolder(item.CabinetID, item.FolderID);
        folder.StatusID = (int)(lockIt ? ItemStatus.Locked : ItemStatus.CheckedIn);
        if (lockIt)
        {
            folder.StatusUserID = by.UserID;
            folder.LockedDateTime = DateTime.Now;
        }
        return DefaultFolderName(folder);
    }

    FolderRecord WorkflowFolder(int cabinetID, int folderID) => FindFolder(cabinetID, folderID)
        ?? throw new ApiException(404, "The folder does not exist in this cabinet.");

    DocumentRecord WorkflowDocument(int cabinetID, int documentID) => FindDocument(cabinetID, documentID)
        ?? throw new ApiException(404, "The document does not exist.");

    public void AddTrace(WorkflowItem item, UserRecord by, string actionName, string destination, string remarks)
    {
        item.Trace.Insert(0, new TraceModel
        {
            CreateDateTime = DateTime.Now,
            SourceName = by.UserName,
            DestinationName = destination,
            StatusName = StatusText(item.Status),
            ActionName = actionName,
            ActionUserName = by.UserName,
            Remarks = remarks ?? "",
        });
        // The folder's or document's own trace shows the route too.
        if (item.Type == WorkFlowType.Document)
            AddDocumentTrace(WorkflowDocument(item.CabinetID, item.DocumentID), $"Workflow: {actionName} ({destination})", by.UserName, remarks, StatusText(item.Status));
        else
            AddFolderTrace(WorkflowFolder(item.CabinetID, item.FolderID), $"Workflow: {actionName}", by.UserName, remarks, destination);
    }
}
