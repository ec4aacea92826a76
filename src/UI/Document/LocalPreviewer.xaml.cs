using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    /// <summary>
    /// The local Document Previewer
    /// </summary>
    public partial class LocalPreviewer : ContentPage
    {
        private Button btnSettingsForMyDetailsBar = new Button();

        #region ' _init_ '

        /// <summary>
        /// Inits This instace with d File Path
        /// </summary>
        /// <param name="FilePath">The File Path</param>
        public LocalPreviewer(string FilePath)
        {
            // The property is set before InitializeComponent, so it already holds the path while
            // the XAML is loaded.
            this.FilePath = FilePath;
            InitializeComponent();
            // pre only exists once InitializeComponent has run, so this line must stay after it.
            pre.FilePath = FilePath;
            
            // Only Android shows the Open In button; every other platform hides it and shows one
            // of the two bars instead.
            if (Device.RuntimePlatform == Device.Android)
            {
                btnOpenIn.IsVisible = true;
            }
            else
            {
                // On non-Android platforms the content is moved down by 20 units at the top, on
                // top of the safe-area handling set in XAML.
                Padding = new Thickness(0, 20, 0, 0);
                btnOpenIn.IsVisible = false;
                
                // App.IsSplitView is read once here, so a later change does not switch this page
                // between the two bars.
                if (App.IsSplitView)
                {
                    // Split view only needs a Setting button, as the Details page will have the Back button automatically
                    MyDetailsBar.Description = "";
                    MyDetailsBar.SetBoxSeparatorBackgroundColor();
                    MyDetailsBar.IsVisible = true;
                    btnSettingsForMyDetailsBar.Text = "";
                    btnSettingsForMyDetailsBar.ImageSource = ImageSource.FromFile("settings.png");
                    MyDetailsBar.AddRightSideButton(btnSettingsForMyDetailsBar);
                }
                else
                {
                    // Full screen mode will always have a back button
                    MyNavBar.IsSettingsVisible = true;
                    MyNavBar.RemoveDescriptionButtonImageAndSetText("Done");
                    MyNavBar.SetBoxSeparatorBackgroundColor();
                    MyNavBar.IsVisible = true;
                }
            }
        }
        #endregion

        #region ' Properties '

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The file path.
        /// </value>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the preview is shown full screen.
        /// </summary>
        public bool DoFullScreen { get; set; }
        #endregion

        #region ' Private methods '

        /// <summary>
        /// This is async void so it can be used directly as a handler. Any failure shows an alert
        /// instead of escaping the handler.
        /// </summary>
        private async void SettingsClicked()
        {
            try
            {
                await Navigation.PushModalAsync(new DocumentPreviewSettingsPage());
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        private async void btnOpenIn_Clicked(object sender, EventArgs e)
        {
            try
            {
                await Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
                await DisplayAlert(App.NameOfApp, ex.Message, "Ok");
            }
        }

        private void BtnSettingsForMyDetailsBar_Clicked(object sender, EventArgs e)
        {
            SettingsClicked();
        }
        #endregion

        #region ' Protected methods '

        /// <inheritdoc/>>
        protected override void OnAppearing()
        {
            // Handlers are attached here and detached in OnDisappearing, so each appearance adds
            // exactly one subscription and repeated showing never doubles a handler.
            this.btnOpenIn.Clicked += btnOpenIn_Clicked;
            btnSettingsForMyDetailsBar.Clicked += BtnSettingsForMyDetailsBar_Clicked;
            MyNavBar.OpenSettingsRequested += SettingsClicked;

            base.OnAppearing();
        }

        /// <inheritdoc/>>
        protected override void OnDisappearing()
        {
            this.btnOpenIn.Clicked -= btnOpenIn_Clicked;
            btnSettingsForMyDetailsBar.Clicked -= BtnSettingsForMyDetailsBar_Clicked;
            MyNavBar.OpenSettingsRequested -= SettingsClicked;

            base.OnDisappearing();
        }
        #endregion

    }


    /// <summary>
    /// Code-only page that shows the same preview view with no nav bar, details bar or Open In
    /// button.
    /// </summary>
    public class LocalPreviewerCode : ContentPage
    {
        public string FilePath { get; set; }
        public LocalPreviewerCode(string FilePath)
        {
            this.FilePath = FilePath;
            this.Title = "Preview";
            var Pre = new LocalPreviewView();
            Pre.FilePath = FilePath;
            Content = Pre;
        }
    }


    /// <summary>
    /// The main preview view for both mobile and mac users.
    /// Mobile will always see this through a ContentPage, 
    /// while mac will see this through a SplitView (if the user OS supports that, otherwise a new ContentPage will be used instead)
    /// </summary>
    public class LocalPreviewView : ContentView
    {
        public LocalPreviewView()
        {
            // IsSplitView is copied once at construction, so it does not follow later changes to
            // App.IsSplitView.
            IsSplitView = App.IsSplitView;
        }
        public string FilePath { get; set; }

        public bool IsSplitView { get; set; }
    }
}
