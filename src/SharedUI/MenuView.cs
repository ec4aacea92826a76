/*
 * Slide-out menu view that turns each button tap into navigation. Each tap runs the same sequence:
 * highlight that button's row and start its spinner, wait briefly, hide the menu, then either
 * broadcast a "ShowPage" message or push a modal page, and finally clear the highlight.
 * SetColorsAndActivity is the shared state switch, and it keeps at most one row highlighted.
 * Logout also calls the server and shows an overlay while the call runs.
 */
using System;
using IxbeLio.Common;
using IxbeLio.UI;
using Cabinet.Portable;
using Xamarin.Forms.Xaml;

namespace IxbeLio.SharedUI
{
    public partial class MenuView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// InitializeComponent creates the btn, box and act controls declared in XAML, so it must
        /// run before AddHandlers touches them.
        /// </summary>
        public MenuView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds one more subscription per button, so calling this twice without
        /// RemoveHandlers in between makes one tap run its handler twice.
        /// </summary>
        public void AddHandlers()
        {
            btnCabinet.Clicked += btnCabinet_Clicked;
            btnSearch.Clicked += btnSearch_Clicked;
            btnWorkflow.Clicked += btnWorkflow_Clicked;
            btnCheckout.Clicked += btnCheckout_Clicked;

            btnFavorites.Clicked += btnFavorites_Clicked;
            btnDocumentTray.Clicked += btnDocumentTray_Clicked;
            btnSettings.Clicked += btnSettings_Clicked;
            btnAbout.Clicked += btnAbout_Clicked;

            btnLogout.Clicked += btnLogout_Clicked;
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing, so this is harmless when
        /// AddHandlers was never called.
        /// </summary>
        public void RemoveHandlers()
        {
            btnCabinet.Clicked -= btnCabinet_Clicked;
            btnSearch.Clicked -= btnSearch_Clicked;
            btnWorkflow.Clicked -= btnWorkflow_Clicked;
            btnCheckout.Clicked -= btnCheckout_Clicked;

            btnFavorites.Clicked -= btnFavorites_Clicked;
            btnDocumentTray.Clicked -= btnDocumentTray_Clicked;
            btnSettings.Clicked -= btnSettings_Clicked;
            btnAbout.Clicked -= btnAbout_Clicked;

            btnLogout.Clicked -= btnLogout_Clicked;
        }
        /// <summary>
        /// The ref parameters always receive this view's own fields and are never reassigned. The
        /// first branch sets the given row on or off. Every later check then compares element Ids,
        /// so every row except the given one is cleared. For example, (boxSearch, actSearch, true)
        /// turns Search green with a running spinner and clears the other eight rows. Passing false
        /// clears all nine rows.
        /// </summary>
        private void SetColorsAndActivity(ref Xamarin.Forms.BoxView boxWithColor, ref Xamarin.Forms.ActivityIndicator actToStart, bool IsStart)
        {
            if (IsStart)
            {
                boxWithColor.BackgroundColor = Xamarin.Forms.Color.FromHex("#D8F2C9");
                actToStart.IsRunning = actToStart.IsVisible = true;
            }
            else
            {
                boxWithColor.BackgroundColor = Xamarin.Forms.Color.Transparent;
                actToStart.IsRunning = actToStart.IsVisible = false;
            }

            // Rows are matched only by their box. Each box is paired here with its own spinner, so
            // a row's spinner is stopped only when its box is not the given one.
            if (this.boxCabinet.Id != boxWithColor.Id)
            {
                this.boxCabinet.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actCabinet.IsRunning = this.actCabinet.IsVisible = false;
            }

            if (this.boxSearch.Id != boxWithColor.Id)
            {
                this.boxSearch.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actSearch.IsRunning = this.actSearch.IsVisible = false;
            }

            if (this.boxWorkflow.Id != boxWithColor.Id)
            {
                this.boxWorkflow.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actWorkflow.IsRunning = this.actWorkflow.IsVisible = false;
            }

            if (this.boxCheckout.Id != boxWithColor.Id)
            {
                this.boxCheckout.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actCheckout.IsRunning = this.actCheckout.IsVisible = false;
            }

            if (this.boxFavorites.Id != boxWithColor.Id)
            {
                this.boxFavorites.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actFavorites.IsRunning = this.actFavorites.IsVisible = false;
            }

            if (this.boxDocumentTray.Id != boxWithColor.Id)
            {
                this.boxDocumentTray.BackgroundColor = Xamarin.Forms.Color.Transparent;
                actDocumentTray.IsRunning = actDocumentTray.IsVisible = false;
            }

            if (this.boxSettings.Id != boxWithColor.Id)
            {
                this.boxSettings.BackgroundColor = Xamarin.Forms.Color.Transparent;
                actSettings.IsRunning = actSettings.IsVisible = false;
            }

            if (this.boxAbout.Id != boxWithColor.Id)
            {
                this.boxAbout.BackgroundColor = Xamarin.Forms.Color.Transparent;
                actAbout.IsRunning = actAbout.IsVisible = false;
            }

            if (this.boxLogout.Id != boxWithColor.Id)
            {
                this.boxLogout.BackgroundColor = Xamarin.Forms.Color.Transparent;
                this.actLogout.IsRunning = this.actLogout.IsVisible = false;
            }
        }

        /// <summary>
        /// Highlights the row, remembers Cabinet when that setting is on, closes the menu and
        /// broadcasts "cabinet". The highlight is cleared right after the message is sent.
        /// </summary>
        private async void btnCabinet_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxCabinet, ref this.actCabinet,  true);

            this.actCabinet.IsRunning =true;
            this.actCabinet.IsVisible = true;

            // Awaiting yields to the UI loop, so the highlight and spinner set above can be drawn
            // before the menu hides.
            await System.Threading.Tasks.Task.Delay(100);

            // Only when the load-last-page setting is on is Cabinet stored as the initial page
            // type. Otherwise the stored value is left as it was.
            if (LocalSettingsHelper.GetLoadLastPage())
                LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Cabinet);

            this.IsVisible = false;
            // The string is passed as the sender, not as data. Subscribers to "ShowPage" with
            // sender type string tell pages apart by this value.
            Xamarin.Forms.MessagingCenter.Send<string>("cabinet", "ShowPage");

            this.SetColorsAndActivity(ref this.boxCabinet, ref this.actCabinet, false);
        }

        private async void btnSearch_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxSearch, ref this.actSearch, true);

            await System.Threading.Tasks.Task.Delay(100);

            if (LocalSettingsHelper.GetLoadLastPage())
                LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Search);

            this.IsVisible = false;
            Xamarin.Forms.MessagingCenter.Send<string>("search", "ShowPage");

            this.SetColorsAndActivity(ref this.boxSearch, ref this.actSearch, false);
        }

        private async void btnFavorites_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxFavorites, ref this.actFavorites, true);

            await System.Threading.Tasks.Task.Delay(100);

            if (LocalSettingsHelper.GetLoadLastPage())
                LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Favorites);

            this.IsVisible = false;
            Xamarin.Forms.MessagingCenter.Send<string>("favorites", "ShowPage");

            this.SetColorsAndActivity(ref this.boxFavorites, ref this.actFavorites, false);
        }

        /// <summary>
        /// Unlike Cabinet, Search, Favorites and Workflow, this handler does not store an initial
        /// page type.
        /// </summary>
        private async void btnDocumentTray_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxDocumentTray, ref this.actDocumentTray, true);

            await System.Threading.Tasks.Task.Delay(100);

            this.IsVisible = false;
            Xamarin.Forms.MessagingCenter.Send<string>("documenttray", "ShowPage");

            this.SetColorsAndActivity(ref this.boxDocumentTray, ref this.actDocumentTray, false);
        }

        /// <summary>
        /// Follows the same sequence as Document Tray and likewise leaves the stored initial page
        /// type unchanged.
        /// </summary>
        private async void btnCheckout_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxCheckout, ref this.actCheckout, true);

            await System.Threading.Tasks.Task.Delay(100);

            this.IsVisible = false;
            Xamarin.Forms.MessagingCenter.Send<string>("checkout", "ShowPage");

            this.SetColorsAndActivity(ref this.boxCheckout, ref this.actCheckout, false);
        }

        private async void btnWorkflow_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxWorkflow, ref this.actWorkflow, true);

            await System.Threading.Tasks.Task.Delay(100);

            if (LocalSettingsHelper.GetLoadLastPage())
                LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Workflow);

            this.IsVisible = false;
            Xamarin.Forms.MessagingCenter.Send<string>("workflow", "ShowPage");

            this.SetColorsAndActivity(ref this.boxWorkflow, ref this.actWorkflow, false);
        }

        /// <summary>
        /// Opens About as a modal page instead of sending a message.
        /// </summary>
        private async void btnAbout_Clicked(object sender, EventArgs e)
        {
            this.SetColorsAndActivity(ref this.boxAbout, ref this.actAbout, true);

            await System.Threading.Tasks.Task.Delay(100);

            this.IsVisible = false;
            // The awaited task finishes once the modal page has been pushed, so the highlight is
            // cleared while About is still showing.
            await this.Navigation.PushModalAsync(new AboutPage());

            this.SetColorsAndActivity(ref this.boxAbout, ref this.actAbout, false);
        }

        private async void btnSettings_Clicked(object sender, EventArgs e)
        {
            SetColorsAndActivity(ref this.boxSettings, ref this.actSettings, true);

            await System.Threading.Tasks.Task.Delay(100);

            this.IsVisible = false;
            await this.Navigation.PushModalAsync(new GlobalSettingsPage());

            this.SetColorsAndActivity(ref this.boxSettings, ref this.actSettings, false);
        }

        /// <summary>
        /// Logout shows ViewTapOut while the server call runs. The "logout" message is sent only
        /// after LogoutAsync completes. If it throws, no message is sent, the menu stays visible
        /// and the exception text is shown in an alert.
        /// </summary>
        private async void btnLogout_Clicked(object sender, EventArgs e)
        {
            try
            {

                this.SetColorsAndActivity(ref this.boxLogout, ref this.actLogout, true);

                await System.Threading.Tasks.Task.Delay(100);

                this.btnLogout.IsEnabled = true;

                this.ViewTapOut.IsVisible = true;

                // LogoutAsync receives the server address and token held on App.
                var clsSess = new Cabinet.Portable.clsSession();
                await clsSess.LogoutAsync(App.ServerURL, App.Token);

                this.IsVisible = false;
                Xamarin.Forms.MessagingCenter.Send<string>("logout", "ShowPage");
            }
            catch (Exception ex)
            {
                // Resets the row and overlay before awaiting the alert, so they are not left
                // showing while the alert is open.
                SetColorsAndActivity(ref this.boxLogout, ref this.actLogout, false);

                this.btnLogout.IsEnabled = true;
                this.ViewTapOut.IsVisible = false;

                // The alert is shown on the application's main page, titled with the app name.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
            finally
            {
                this.btnLogout.IsEnabled = true;
                this.ViewTapOut.IsVisible = false;

                this.SetColorsAndActivity(ref this.boxLogout, ref this.actLogout, false);
            }
        }
    }
}
