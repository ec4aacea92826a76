using System;
using Xamarin.Forms;

namespace IxbeLio.SharedUI
{
    /// <summary>
    /// A page that shows the online mobile setup page and lets the user
    /// go back or switch to entering connection settings.
    /// </summary>
    public partial class RegistrationPage : ContentPage
    {
        /// <summary>
        /// Builds the page from the XAML, where the back button starts visible and the
        /// connection-settings button starts hidden.
        /// </summary>
        public RegistrationPage()
        {
            InitializeComponent();
            // Some operating systems require a specific margin at the top of the app to ensure that the content doesn't go into the top navigation bar on mobile devices.
            if (Device.RuntimePlatform == "iOS")
                Padding = new Thickness(0, 20, 0, 0);
            // Collapses the 20-unit bottom spacer row that the XAML reserves, on every platform.
            grdRowWindowsSpacer.Height = new GridLength(0, GridUnitType.Absolute);

            Style = (Style)Application.Current.Resources["DefaultPageStyle"];

            // Setting the source starts the first load, which raises Navigating and shows the
            // spinner.
            webV.Source = "http://www.docs-vendor.example/mobilesetup/";
        }

        /// <summary>
        /// Gets or sets a value indicating whether the back button is visible.
        /// </summary>
        public bool IsBackButtonVisible { get => btnBack.IsVisible; set => btnBack.IsVisible = value; }

        /// <summary>
        /// Gets or sets a value indicating whether the Enter Connection Settings button is visible.
        /// </summary>
        public bool IsEnterConnectionSettingsButtonVisible { get => btnEnterConnectionSettings.IsVisible; set => btnEnterConnectionSettings.IsVisible = value; }

        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }

        public delegate void EnterConnectionSettingsRequestedEventHandler();
        public event EnterConnectionSettingsRequestedEventHandler EnterConnectionSettingsRequested;

        private async void btnEnterConnectionSettings_Clicked(object sender, EventArgs e)
        {
            // Pops the page without animation before raising the event, so a handler that opens
            // connection settings runs after this page is gone.
            await Navigation.PopModalAsync(false);
            // The event is skipped when nobody subscribed.
            if (EnterConnectionSettingsRequested != null)
            { 
                EnterConnectionSettingsRequested();
            }
        }

        /// <summary>
        /// Hides the spinner once a load ends; it shows again on each new navigation.
        /// </summary>
        private void webvMain_Navigated(object sender, WebNavigatedEventArgs e)
        {
            ActVNav.IsEnabled = false;
            ActVNav.IsRunning = false;
            ActVNav.IsVisible = false;
        }

        private void webvMain_Navigating(object sender, WebNavigatingEventArgs e)
        {
            ActVNav.IsEnabled = true;
            ActVNav.IsRunning = true;
            ActVNav.IsVisible = true;
        }
    }
}
