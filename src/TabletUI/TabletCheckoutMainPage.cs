/*
 * Builds the tablet checkout screen as a split master-detail page. The master is a navigation
 * stack rooted at a CheckoutPage that is given the login manager. The detail is a blank
 * placeholder, and its form depends on the platform. The inherited Popped handler is attached only
 * between appearing and disappearing.
 */
using IxbeLio.Common;
using IxbeLio.UI.Checkout;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletCheckoutMainPage : MyMasterDetailPageTemplate
    {
        ILoginManager iml;

        public TabletCheckoutMainPage(ILoginManager iml)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Padding = new Thickness(0, 35, 0, 0); //top for ios, for the bluetooth thingy.
            }
            else
            {
                Padding = new Thickness(0, 0, 0, 0);
            }


            this.iml = iml;
            Title = "Tablet Checkout Main Page";

            // Split keeps the master and the detail visible side by side instead of sliding the
            // master over the detail.
            MasterBehavior = MasterBehavior.Split;

            CustomNavPageRef = new CustomNavigationPage(new CheckoutPage(iml))
            {
                Title = "Checkout"
            };
            Master = CustomNavPageRef;


            // On iOS the detail is a page holding only an empty label. DefaultPageStyle must exist
            // in the application resources as a Style, or the lookup or the cast fails.
            if (Device.RuntimePlatform == "iOS")
            {
                ContentPage cp = new ContentPage();
                cp.Content = new Label()
                {
                    Text = "",
                };
                cp.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

                Detail = cp;
            }
            else
            {
                //IMPORTANT, add navbar on the left side of screen, until the OS fixes this issue.
                ContentPage emptyPage = new ContentPage();
                emptyPage.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
                DetailsPageNavBarView iv = new DetailsPageNavBarView()
                {
                    Description = "",
                };

                emptyPage.Content = iv;

                Detail = emptyPage;
            }

        }

        /// <summary>
        /// Paired with the removal in OnDisappearing, so a page shown several times keeps one
        /// subscription and the handler runs once per pop.
        /// </summary>
        protected override void OnAppearing()
        {
            //subscribe
            CustomNavPageRef.Popped += RefNavPage_Popped;
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            //unsub
            CustomNavPageRef.Popped -= RefNavPage_Popped;
            base.OnDisappearing();
        }

    }
}
