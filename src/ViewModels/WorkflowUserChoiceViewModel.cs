/*
 * Workflow user choice whose string form is its DisplayValue, empty when that value is null.
 */
using Cabinet.Portable.Models.Workflow.Common;

namespace IxbeLio.ViewModels
{
    public class WorkflowUserChoiceViewModel : WorkflowUserChoice
    {
        public override string ToString()
        {
            return string.Format("{0}", this.DisplayValue);
        }
    }
}
