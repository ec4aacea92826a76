/*
 * View model exposing read-only help text fixed at construction, plus BindableBase's link command.
 */
using Galtarix.SellaLixMobile.Common;

namespace Galtarix.SellaLixMobile.ViewModels
{
    public class LoginViewModel : BindableBase
    {
        public LoginViewModel()
        {
            HelpText = "Help";
        }

        public string HelpText { get;  } 

    }
}
