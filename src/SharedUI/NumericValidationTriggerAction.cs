/*
 * Defines a trigger action for Entry controls; invoking it changes nothing.
 */
using Xamarin.Forms;

namespace IxbeLio.SharedUI
{
    public class NumericValidationTriggerAction : TriggerAction<Entry>
    {
        protected override void Invoke(Entry entry)
        {
        }
    }
}
