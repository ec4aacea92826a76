// Stand-in for the document-management server: its workflow part (groups, routing rules, inbox items with their
// trace), kept in memory and loaded at start from Seed/workflow.json.
using Cabinet.Portable.Models;
using ItemStatus = Cabinet.Portable.Models.Enumerations.Status;
using WfStatus = Cabinet.Portable.Enumerations.Status;
using WorkFlowType = Cabinet.Portable.Models.Workflow.Enumerations.WorkFlowType;
using WorkflowDestinationType = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowDestinationType;
using WorkflowStepType = Cabinet.Portable.Models.Workflow.Enumerations.WorkflowStepType;

namespace CabinetServer;

/// <summary>A group of users items can be sent to; any member may claim an item sent to it.</summary>
public class WorkflowGroup
{
    public int GroupID { get; set; }
    public string Name { get; set; }
    public List<int> Members { get; set; } = new();
}

/// <summary>One destination of a rule step.</summary>
public class WorkflowChoice
{
    public WorkflowDestinationType DestinationType { get; set; }
    public int SendToID { get; set; }
    /// <summary>Shown in the pick list; the destination's name when empty.</summary>
    public string DisplayValue { get; set; }
}

/// <summary>A typed value that sends the item on to another rule: an exact match (case ignored) or, with
/// <see cref="Over"/>, any number above it.</summary>
public class WorkflowValueRule
{
    public string Value { get; set; }
    public decimal? Over { get; set; }
    public int RuleID { get; set; }
}

/// <summary>One step of a rule. StaticUser: the first choice is the fixed destination (a user, group, folder, or a
/// rule to hop to); Choice: the user picks one of the choices; StaticValue: the typed value is evaluated against
/// <see cref="Values"/>, no match goes to the first choice; LookupStrategy: the server resolves the destination
/// from the first choice (a rule to run, a folder to file in).</summary>
public class WorkflowStep
{
    public WorkflowStepType StepType { get; set; }
    public string Label { get; set; }
    public List<WorkflowChoice> Choices { get; set; } = new();
    public List<WorkflowValueRule> Values { get; set; } = new();
    public bool IsAutoPopulated { get; set; }
}

/// <summary>A routing rule: its steps in order. When the steps are used up the item is filed in
/// <see cref="FilingFolderID"/> (0 = where it is).</summary>
public class WorkflowRule
{
    public int RuleID { get; set; }
    public string Name { get; set; }
    public int FilingFolderID { get; set; }
    public List<WorkflowStep> Steps { get; set; } = new();
}

/// <summary>A folder or document on a route: whose inbox it is in, its status, its rule position and its trace
/// (newest first).</summary>
public class WorkflowItem
{
    public int WorkFlowID { get; set; }
    public WorkFlowType Type { get; set; }
    public int CabinetID { get; set; }
    public int FolderID { get; set; }
    public int DocumentID { get; set; }
    /// <summary>The user (or, with <see cref="IsGroup"/>, the group) whose inbox holds the item.</summary>
    public int ToID { get; set; }
    public bool IsGroup { get; set; }
    public int FromUserID { get; set; }
    /// <summary>Who started the route (rejections go back to them).</summary>
    public int OriginatorID { get; set; }
    public WfStatus Status { get; set; }
    public int RuleID { get; set; }
    /// <summary>The step of <see cref="RuleID"/> that decides the next destination.</summary>
    public int StepIndex { get; set; }
    /// <summary>The holder's remarks, written to the trace with the next action.</summary>
    public string Remarks { get; set; }
    public bool IsPrivateRoute { get; set; }
    /// <summary>Filed: out of every inbox.</summary>
    public bool Finished { get; set; }
    public List<TraceModel> Trace { get; set; } = new();
}

public partial class ServerState
{
    public List<WorkflowGroup> Groups { get; private set; } = new();
    public List<WorkflowRule> Rules { get; private set; } = new();
    /// <summary>Seeded items are numbered from 1001, apart from rule IDs: PreProcessRouteRule gets either.</summary>
    public List<WorkflowItem> WorkflowItems { get; private set; } = new();

    partial void LoadWorkflow(string seedFolder)
    {
        ReadSeed(seedFolder, "workflow");
        // A folder or document on a route shows it (3 private, 4 public), as when a route is started.
        foreach (var item in WorkflowItems.Where(i => !i.Finished))
        {
            var status = (int)(item.IsPrivateRoute ? ItemStatus.Private : ItemStatus.Public);
            if (item.Type == WorkFlowType.Document)
            {
                if (FindDocument(item.CabinetID, item.DocumentID) is { StatusID: (int)ItemStatus.CheckedIn } doc)
                    doc.StatusID = status;
            }
            else if (FindFolder(item.CabinetID, item.FolderID) is { StatusID: (int)ItemStatus.CheckedIn } folder)
                folder.StatusID = status;
        }
    }
}
