/*
 * Builds the tablet workflow screen as a split master-detail page. The master is a navigation
 * stack rooted at a WorkflowPage constructed with the login manager. The detail is a blank
 * placeholder chosen per platform: an empty label on iOS, and a DetailsPageNavBarView elsewhere.
 * The inherited Popped handler is attached while the page is visible and detached when it leaves.
 */
using IxbeLio.Common;
using IxbeLio.UI.Workflow;
using Xamarin.Forms;

namespace IxbeLio.TabletUI
{
    public class TabletWorkflowMainPage : MyMasterDetailPageTemplate
    {

        ILoginManager iml;

        public TabletWorkflowMainPage(ILoginManager iml)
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
            Title = "Tablet Workflow Main Page";

            MasterBehavior = MasterBehavior.Split;

            // The stack must be created here, because both OnAppearing and OnDisappearing
            // dereference CustomNavPageRef.
            CustomNavPageRef = new CustomNavigationPage(new WorkflowPage(iml))
            {
                Title = "Workflow",
            };
            Master = CustomNavPageRef;


            // RuntimePlatform is compared as an exact string, so any platform other than iOS takes
            // the nav bar branch. Both branches need DefaultPageStyle to be a Style in the
            // application resources.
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
                ContentPage emptyWorkflowPage = new ContentPage();
                emptyWorkflowPage.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
                DetailsPageNavBarView iv = new DetailsPageNavBarView()
                {
                    Description = "",
                };

                emptyWorkflowPage.Content = iv;

                Detail = emptyWorkflowPage;
            }
        }

        /// <summary>
        /// Matching the removal in OnDisappearing prevents duplicate subscriptions, which would run
        /// the handler several times per pop.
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
