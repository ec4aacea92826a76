/*
 * Builds a two-tab container: a sample tab showing a blue and a red box, and a settings tab
 * hosting GlobalSettingsPage. Each tab is wrapped in its own NavigationPage, so each keeps a
 * separate navigation stack.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI
{
    public class MainTabContainerPage : TabbedPage
    {

        public MainTabContainerPage()
        {
            this.Title = "TabbedPage";

            var SamplePage = new ContentPage
            {
                Title = "Blue and Red",
                Content = new StackLayout
                {
                    Children = {
                        new BoxView {Color = Color.Blue },
                        new BoxView { Color =  Color.Red }
                    }
                }
            };

            var SamplePageNavigation = new NavigationPage(SamplePage)
            {
                Title = "Blue and Red",
                IconImageSource = ImageSource.FromFile("Cabinet.png")
            };

            // Creating the settings page here means its settings load and fingerprint check start
            // when this container is built, not when the tab is first opened.
            var SettingsPage = new GlobalSettingsPage();

            var SettingsPageNavigation = new NavigationPage(SettingsPage)
            {
                Title = "Settings",
                IconImageSource = ImageSource.FromFile("Cabinet.png")
            };

            // Tabs appear in the order they are added, sample first and settings second, and both
            // use the same icon file.
            Children.Add(SamplePageNavigation);
            Children.Add(SettingsPageNavigation);
        }
    }
}
