/*
 * Extends the tab model so its string form is just its Name.
 */
using Cabinet.Portable.Models;

namespace IxbeLio.ViewModels
{
    public class TabViewModel : TabModel
    {
        public override string ToString()
        {
            return string.Format("{0}", this.Name);
        }
    }
}
