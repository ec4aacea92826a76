/*
 * Lets the user choose how document previews are shown: whether breadcrumbs are visible, a color
 * mode and a size mode. On load, the stored enum values are turned into display names, which
 * select the matching picker entries. On save, the selected display names are lowercased, trimmed
 * and matched back to enum values, which are written through LocalSettingsHelper, while the
 * breadcrumb flag goes to Helpers.Settings. Saving runs both from the save button, which then pops
 * the modal, and from the hardware back button.
 */
using IxbeLio.Common;
using Cabinet.Portable.Enumerations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentPreviewSettingsPage : ContentPage
    {
        public DocumentPreviewSettingsPage()
        {
            InitializeComponent();

            // The page style comes from the application-wide resource dictionary, so the page
            // matches the others using the same key.
            this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            LoadSettings();
        }

        private void LoadSettings()
        {
            try
            {
                // The switch is set before the pickers are filled, so it keeps the stored value
                // even if a later step throws into the catch.
                switchShowDocumentPreviewBreadCrumbs.IsToggled = Helpers.Settings.DocumentPreviewBreadCrumbsIsVisible;

                // Item order matters: the catch below selects by index, and each name here must
                // match a SaveSettings case once lowercased and trimmed.
                pickerColorMode.Items.Add("Original");
                pickerColorMode.Items.Add("Black And White");
                pickerColorMode.Items.Add("Grayscale");
                pickerColorMode.Items.Add("Color");

                pickerSizeMode.Items.Add("Original");
                pickerSizeMode.Items.Add("Smallest");
                pickerSizeMode.Items.Add("Small");
                pickerSizeMode.Items.Add("Medium");
                pickerSizeMode.Items.Add("Large");
                pickerSizeMode.Items.Add("Largest");

                // Both translators only return names that exist in these lists, so IndexOf finds a
                // real entry rather than -1.
                pickerSizeMode.SelectedIndex = pickerSizeMode.Items.IndexOf(TranslateDisplayNameOfSizeMode());
                pickerColorMode.SelectedIndex = pickerColorMode.Items.IndexOf(TranslateDisplayNameOfColorMode());
            }
            catch (System.Exception)
            {
                // Index 4 is "Large" and index 1 is "Black And White", the same defaults that
                // SaveSettings writes on failure.
                pickerSizeMode.SelectedIndex = 4;
                pickerColorMode.SelectedIndex = 1;
            }
        }

        /// <summary>
        /// Settings are written synchronously before the modal is popped, so the page that
        /// reappears can already read them.
        /// </summary>
        private async void btnSaveSelectionAndBack_Clicked(object sender, System.EventArgs e)
        {
            //// Save Settings
            SaveSettings();

            await Navigation.PopModalAsync();
        }

        private void SaveSettings()
        {
            try
            {
                // If nothing is selected, SelectedIndex is -1 and this indexer throws, which sends
                // control to the catch that writes the defaults.
                string displayNameNewColorMode = pickerColorMode.Items[pickerColorMode.SelectedIndex].ToString();

                // Example: "Medium" becomes "medium" and stores Size1024x768. An unmatched name
                // falls back to Size1280x1024.
                switch (pickerSizeMode.Items[pickerSizeMode.SelectedIndex].ToString().ToLower().Trim())
                {
                    case "smallest":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size640x480);
                        break;
                    case "small":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size800x600);
                        break;
                    case "medium":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size1024x768);
                        break;
                    case "large":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size1280x1024);
                        break;
                    case "largest":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size1400x1050);
                        break;
                    case "original":
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.SizeOriginal);
                        break;
                    default:
                        LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size1280x1024);
                        break;
                }

                // Example: "Black And White" becomes "black and white" and stores BlackAndWhite,
                // which is also the fallback for unmatched names.
                switch (displayNameNewColorMode.ToLower().Trim())
                {
                    case "original":
                        LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.Original);
                        break;
                    case "black and white":
                        LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.BlackAndWhite);
                        break;
                    case "grayscale":
                        LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.Grayscale);
                        break;
                    case "color":
                        LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.Color);
                        break;
                    default:
                        LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.BlackAndWhite);
                        break;
                }

                // This is reached only if both mode writes succeed, so a failure above leaves the
                // breadcrumb flag unsaved.
                Helpers.Settings.DocumentPreviewBreadCrumbsIsVisible = switchShowDocumentPreviewBreadCrumbs.IsToggled;
            }
            catch (System.Exception)
            {
                //Catch any problems, and just take the default values
                LocalSettingsHelper.SetDocumentPreviewColorMode(ExtractionColorMode.BlackAndWhite);
                LocalSettingsHelper.SetDocumentPreviewSizeMode(ExtractionSizeMode.Size1280x1024);
            }
        }

        /// <summary>
        /// Matches the stored enum's lowercased name, e.g. Size1280x1024 gives "size1280x1024",
        /// which maps to "Large". The initial "Small" survives only when reading the setting
        /// throws, while an unknown value maps to "Smallest".
        /// </summary>
        private string TranslateDisplayNameOfSizeMode()
        {
            string displayName = "Small";

            try
            {
                switch (LocalSettingsHelper.GetDocumentPreviewSizeMode().ToString().ToLower().Trim())
                {
                    case "size640x480":
                        displayName = "Smallest";
                        break;
                    case "size800x600":
                        displayName = "Small";
                        break;
                    case "size1024x768":
                        displayName = "Medium";
                        break;
                    case "size1280x1024":
                        displayName = "Large";
                        break;
                    case "size1400x1050":
                        displayName = "Largest";
                        break;
                    case "sizeoriginal":
                        displayName = "Original";
                        break;
                    default:
                        displayName = "Smallest";
                        break;
                }
            }
            catch (System.Exception)
            {
                //Just take the default values
            }

            return displayName;
        }

        /// <summary>
        /// Works the same way for color, e.g. Grayscale gives "grayscale", which maps to
        /// "Grayscale". An exception or an unknown value both yield "Black And White".
        /// </summary>
        private string TranslateDisplayNameOfColorMode()
        {
            string displayName = "Black And White";

            try
            {
                switch (LocalSettingsHelper.GetDocumentPreviewColorMode().ToString().ToLower().Trim())
                {
                    case "original":
                        displayName = "Original";
                        break;
                    case "blackandwhite":
                        displayName = "Black And White";
                        break;
                    case "grayscale":
                        displayName = "Grayscale";
                        break;
                    case "color":
                        displayName = "Color";
                        break;
                    default:
                        displayName = "Black And White";
                        break;
                }
            }
            catch (System.Exception)
            {
                //Just take the default values
            }

            return displayName;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // This message is sent on every disappearance, whether or not anything was saved, so
            // subscribers listening for this sender type and key can refresh.
            MessagingCenter.Send<DocumentPreviewSettingsPage>(this, "DocumentPreviewSettingsPageClosed");
        }

        /// <summary>
        /// The hardware back button skips the save button, so settings are saved here before the
        /// base handling closes the page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // Save Settings
            SaveSettings();

            return base.OnBackButtonPressed();
        }
    }
}
