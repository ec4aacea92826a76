/*
 * Navigation page subclass that only passes its root page to the base constructor.
 */
using Xamarin.Forms;

namespace IxbeLio.Common
{
    public class CustomNavigationPage : NavigationPage
    {
        public CustomNavigationPage(Page content) : base(content)
        {
        }
    }
}
