/*
 * Shows and saves app-wide preferences: which page opens at startup, whether the last viewed page
 * is reloaded, and fingerprint unlock. The constructor fills the controls from stored settings,
 * then checks for fingerprint hardware to show or hide that row. Leaving through the on-screen
 * back button or the hardware back key writes the controls back to storage through SaveSettings.
 * LoadSettings and SaveSettings both rely on the picker's item order (Cabinet, Search, Workflow,
 * Favorites) to map between an index and a page type.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using IxbeLio.Common;
using IxbeLio.Helpers;

namespace IxbeLio.UI
{
    public partial class GlobalSettingsPage : ContentPage
    {
        public GlobalSettingsPage()
        {
            InitializeComponent();

            // The "as" cast leaves Style null if the resource under this key is not a Style.
            Style = (Application.Current.Resources["DefaultPageStyle"] as Style);

            // LoadSettings fills every control synchronously, while LoadFingerPrintUnlock only
            // finishes its work after the constructor has returned.
            LoadSettings();
            LoadFingerPrintUnlock();
        }

        /// <summary>
        /// This is async void and is started from the constructor after LoadSettings. The page may
        /// appear before the fingerprint row's visibility is set.
        /// </summary>
        private async void LoadFingerPrintUnlock ()
        {
            try
            {
                // An exception from the availability check is shown in an alert, so it does not
                // escape this async void method.
                var available = await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync();

                if(available == true)
                {
                    // The row's visibility matters later, because SaveSettings stores the switch
                    // value only while the switch is visible.
                    lblFingerPrint.IsVisible = true;
                    swFingerPrint.IsVisible = true;

                    swFingerPrint.IsToggled = IxbeLio.Helpers.Settings.IsFingerPrintUnlockEnabled;
                }
                else
                {
                    lblFingerPrint.IsVisible = false;
                    swFingerPrint.IsVisible = false;
                }

            }
            catch (Exception exp)
            {
                await DisplayAlert(App.NameOfApp, exp.Message, "Ok");
            }
        }

        private void LoadSettings()
        {
            pickerStartupPage.Items.Add("Cabinet");
            pickerStartupPage.Items.Add("Search");
            pickerStartupPage.Items.Add("Workflow");
            pickerStartupPage.Items.Add("Favorites");

            swLastViewedPage.IsToggled = LocalSettingsHelper.GetLoadLastPage();
            // Loaded here too, so a save before LoadFingerPrintUnlock has finished keeps it.
            swFingerPrint.IsToggled = IxbeLio.Helpers.Settings.IsFingerPrintUnlockEnabled;

            // A stored page type maps to its picker position, so Workflow selects index 2. Any
            // other value, such as Share, falls back to Cabinet at index 0.
            switch (LocalSettingsHelper.GetInitialPageTypeToShow())
            {
                case IxbeLioPages.Cabinet:
                    pickerStartupPage.SelectedIndex = 0;
                    break;
                case IxbeLioPages.Search:
                    pickerStartupPage.SelectedIndex = 1;
                    break;
                case IxbeLioPages.Workflow:
                    pickerStartupPage.SelectedIndex = 2;
                    break;
                case IxbeLioPages.Favorites:
                    pickerStartupPage.SelectedIndex = 3;
                    break;
                default:
                    pickerStartupPage.SelectedIndex = 0;
                    break;
            }
        }

        private void SaveSettings()
        {
            // If the switch is hidden, fingerprint unlock is stored as off, and the saved unlock
            // credentials are left unchanged.
            if (swFingerPrint.IsVisible == true)
            {
                IxbeLio.Helpers.Settings.IsFingerPrintUnlockEnabled = swFingerPrint.IsToggled;

                if(swFingerPrint.IsToggled == true)
                {
                    // Turning the switch on copies the current sign-in user name and password into
                    // the fingerprint unlock settings. Turning it off clears both to empty
                    // strings.
                    IxbeLio.Helpers.Settings.FingerPrintUnlockUsername = IxbeLio.Helpers.Settings.UserName;
                    IxbeLio.Helpers.Settings.FingerPrintUnlockPassword = IxbeLio.Helpers.Settings.Password;
                }
                else
                {
                    IxbeLio.Helpers.Settings.FingerPrintUnlockUsername = string.Empty;
                    IxbeLio.Helpers.Settings.FingerPrintUnlockPassword = string.Empty;
                }
            }
            else
            {
                IxbeLio.Helpers.Settings.IsFingerPrintUnlockEnabled = false;
            }

            LocalSettingsHelper.SetLoadLastPage(swLastViewedPage.IsToggled);

            // The picker index maps back to a page type in the order LoadSettings added the items,
            // so index 3 saves Favorites. An index of -1, meaning nothing is selected, takes the
            // default and saves Cabinet.
            switch (pickerStartupPage.SelectedIndex)
            {
                case 0:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Cabinet);
                    break;
                case 1:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Search);
                    break;
                case 2:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Workflow);
                    break;
                case 3:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Favorites);
                    break;
                case 4:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Share);
                    break;
                default:
                    LocalSettingsHelper.SetInitialPageTypeToShow(IxbeLioPages.Cabinet);
                    break;
            }
        }

        void btnPickTest_Clicked(object sender, EventArgs e)
        {
        }


        void btnBack_Clicked(object sender, EventArgs e)
        {
            SaveSettings();

            this.Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware back key saves through the same path as btnBack_Clicked. The base call
            // then decides whether navigation goes ahead.
            SaveSettings();

            return base.OnBackButtonPressed();
        }
    }
}
