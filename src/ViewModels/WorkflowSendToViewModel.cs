/*
 * Adds an image file name to a workflow send-to destination: group.png for Group destinations,
 * userone.png otherwise.
 */
using Cabinet.Portable.Models.Workflow;
using static Cabinet.Portable.Models.Workflow.Enumerations;

namespace IxbeLio.ViewModels
{
    public class WorkflowSendToViewModel : WorkflowSendToModel
    {
        public string DisplayImage
        {
            get
            {
                if(this.Type == WorkflowDestinationType.Group)
                {
                    return "group.png";
                }
                else
                {
                    // Every destination type other than Group falls to this default image.
                    return "userone.png";
                }
            }
        }
    }
}
