/*
 * Builds the tablet cabinet screen as a split master-detail page. The master is a navigation stack
 * rooted at a CabinetPage that holds the login manager, and the detail is a
 * CabinetInformationPage. The inherited Popped handler is attached only while the page is on
 * screen.
 */
using IxbeLio.Common;
using IxbeLio.UI.Cabinet;
using IxbeLio.UI.CabinetUI;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletCabinetMainPage : MyMasterDetailPageTemplate
    {
        ILoginManager iml;

        public TabletCabinetMainPage(ILoginManager iml)
        {
            // RuntimePlatform is matched as an exact string, so only iOS gets the top inset and
            // every other platform gets zero padding.
            if(Device.RuntimePlatform == "iOS")
            {
                Padding = new Thickness(0, 35, 0, 0); //top for ios, for the bluetooth thingy.
            }
            else
            {
                Padding = new Thickness(0, 0, 0, 0);
            }

            this.iml = iml;
            Title = "Tablet Cabinet Main Page";

            MasterBehavior = MasterBehavior.Split;

            CabinetInformationPage cip = new CabinetInformationPage();

            CabinetPage cp = new CabinetPage();
            cp.iml = iml;
            CustomNavPageRef = new CustomNavigationPage(cp)
            {
                Title = "Cabinet",
                Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"],
            };

            Master = CustomNavPageRef;
            Detail = cip;
        }

        /// <summary>
        /// CustomNavPageRef must already be set by the constructor. OnDisappearing removes this
        /// subscription, so repeated appearances never stack duplicate handlers.
        /// </summary>
        protected override void OnAppearing()
        {
            //subscribe
            CustomNavPageRef.Popped += RefNavPage_Popped;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            //remove subscription
            CustomNavPageRef.Popped -= RefNavPage_Popped;
            base.OnDisappearing();
        }

    }
}
