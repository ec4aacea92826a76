/*
 * Builds the tablet favorites screen as a split master-detail page. The master is a navigation
 * stack rooted at a MainFavoritesPage that is constructed with the login manager. The detail
 * starts as a blank placeholder: an empty label on iOS, and a nav bar view with an empty
 * description elsewhere. The inherited Popped handler is attached only while the page is shown.
 */
using IxbeLio.Common;
using IxbeLio.UI.Favorites;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletFavoritesMainPage : MyMasterDetailPageTemplate
    {
        ILoginManager iml;

        public TabletFavoritesMainPage(ILoginManager iml)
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
            Title = "Tablet Favorites Main Page";

            MasterBehavior = MasterBehavior.Split;




            // CustomNavPageRef must be assigned here, because both lifecycle overrides use it and
            // would fail on a null reference otherwise.
            CustomNavPageRef = new CustomNavigationPage(new MainFavoritesPage(iml))
            {
                Title = "Favorites",
            };
            Master = CustomNavPageRef;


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
                ContentPage favoritesEmptyPage = new ContentPage();
                favoritesEmptyPage.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
                // On platforms other than iOS the detail holds a DetailsPageNavBarView with an
                // empty Description, where iOS uses the blank label.
                DetailsPageNavBarView iv = new DetailsPageNavBarView()
                {
                    Description = "",
                };

                favoritesEmptyPage.Content = iv;

                Detail = favoritesEmptyPage;
            }
        }

        /// <summary>
        /// Each addition here is matched by a removal in OnDisappearing, so the handler fires once
        /// per pop however often the page reappears.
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
