/*
 * Builds the tablet search screen as a split master-detail page. The master is a navigation stack
 * rooted at a SearchPage, and the detail starts blank: an empty label on iOS, and a nav bar view
 * elsewhere. Popped events from the master stack reach the inherited handler only between
 * OnAppearing and OnDisappearing.
 */
using IxbeLio.Common;
using IxbeLio.UI.Search;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletSearchMainPage : MyMasterDetailPageTemplate
    {
        ILoginManager iml;

        public TabletSearchMainPage(ILoginManager iml)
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
            Title = "Tablet Search Main Page";

            MasterBehavior = MasterBehavior.Split;

            // The login manager is assigned after construction, so nothing in SearchPage's
            // constructor can use it.
            SearchPage sp = new SearchPage();
            sp.iml = iml;
            CustomNavPageRef = new CustomNavigationPage(sp)
            {
                Title = "Search",
            };
            Master = CustomNavPageRef;


            // On iOS the detail is an empty label page. Both branches take DefaultPageStyle, which
            // must be a Style in the application resources, or the lookup or cast fails.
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
                ContentPage searchEmptyPage = new ContentPage();
                searchEmptyPage.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
                DetailsPageNavBarView iv = new DetailsPageNavBarView()
                {
                    Description = "",
                };

                searchEmptyPage.Content = iv;

                Detail = searchEmptyPage;
            }

        }

        /// <summary>
        /// Requires the CustomNavPageRef created in the constructor. Unsubscribing in
        /// OnDisappearing keeps one handler per visible period, so pops are never handled twice.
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
