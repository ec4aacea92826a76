/*
 * View model with no state beyond BindableBase's notification and link command.
 */
using Galtarix.SellaLixMobile.Common;

namespace Galtarix.SellaLixMobile.ViewModels
{
    public class AboutViewModel : BindableBase
    {
        public AboutViewModel()
        {
        }
    }
}
