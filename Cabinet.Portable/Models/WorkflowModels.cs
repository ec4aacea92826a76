/*
 * Defines the workflow inbox shapes. WorkflowModel is one inbox item tied to a cabinet, folder and
 * document; WorkflowSendToModel is a user or group destination; WorkflowRuleModel names a rule;
 * and PreProcessRouteRuleModel gives a rule's current step with the choices offered to the user.
 * WorkFlowType, WorkflowDestinationType and WorkflowStepType come from the nested
 * Workflow.Enumerations class through the using static directive.
 */
using System.Collections.Generic;
using Cabinet.Portable.Models.Workflow.Common;
using static Cabinet.Portable.Models.Workflow.Enumerations;

namespace Cabinet.Portable.Models.Workflow
{
    /// <summary>An inbox item.</summary>
    public class WorkflowModel
    {
        public int WorkFlowID { get; set; }
        public WorkFlowType Type { get; set; }
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        public int DocumentID { get; set; }
        public virtual string Title { get; set; }
        public virtual bool IsCheckedOut { get; set; }
        /// <summary>
        /// Written out in full to pick the Status enum of Cabinet.Portable.Enumerations;
        /// StatusValue carries a separate text form next to it.
        /// </summary>
        public Cabinet.Portable.Enumerations.Status Status { get; set; }
        public string StatusValue { get; set; }
        public string Extension { get; set; }
        public string FromUserName { get; set; }
        public int ToID { get; set; }
        public string ToUserName { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>Who claimed the item (first touch).</summary>
        public string CurrentUserName { get; set; }
        /// <summary>&gt; 0 when the item is routed by a rule.</summary>
        public int RuleID { get; set; }
    }

    public class WorkflowSendToModel
    {
        public int ID { get; set; }
        public WorkflowDestinationType Type { get; set; }
        public string UserGroupName { get; set; }
    }

    public class WorkflowRuleModel
    {
        public int RuleID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The current step of a rule.</summary>
    public class PreProcessRouteRuleModel
    {
        public WorkflowStepType StepType { get; set; }
        public string Label { get; set; }
        /// <summary>
        /// Starts empty, so a step that offers no choices still gives a list that can be iterated.
        /// </summary>
        public List<WorkflowUserChoice> ChoiceList { get; set; } = new List<WorkflowUserChoice>();
    }
}

namespace Cabinet.Portable.Models.Workflow.Common
{
    /// <summary>
    /// DestinationType tells which kind of destination SendToID names, matching
    /// WorkflowSendToModel's ID and Type pair.
    /// </summary>
    public class WorkflowUserChoice
    {
        public int SendToID { get; set; }
        public Cabinet.Portable.Models.Workflow.Enumerations.WorkflowDestinationType DestinationType { get; set; }
        public bool IsAutoPopulated { get; set; }
        public string DisplayValue { get; set; }
    }
}
