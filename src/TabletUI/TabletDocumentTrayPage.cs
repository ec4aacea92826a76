/*
 * Builds the tablet document tray screen as a split master-detail page. The master is a navigation
 * stack rooted at a DocumentTrayPage that receives this page's login manager. The detail is a
 * styled page with an empty label on every platform, with no platform branch.
 */
using IxbeLio.Common;
using IxbeLio.UI.DocumentTray;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletDocumentTrayPage : MyMasterDetailPageTemplate
    {

        ILoginManager iml;
        public TabletDocumentTrayPage(ILoginManager iml)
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
            Title = "Tablet Document Tray Main Page";

            MasterBehavior = MasterBehavior.Split;

            // The object initializer sets the tray page's login manager before the navigation page
            // is built around it.
            CustomNavPageRef = new CustomNavigationPage(new DocumentTrayPage(false)
            {
                iml = this.iml,
            })
            {
                Title = "Tray"
            };

            Master = CustomNavPageRef;



            ContentPage cp = new ContentPage();
            cp.Content = new Label()
            {
                Text = "",
            };
            cp.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            Detail = cp;
        }


        //Getting pops back from tray page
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
