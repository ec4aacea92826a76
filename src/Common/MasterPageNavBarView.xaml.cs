/*
 * Reusable navigation bar view whose properties show or hide its back, settings and menu buttons
 * and read or set the description button's text. Back clicks pop the page from the navigation
 * stack of the page hosting the view, with BackIsModal choosing between the modal and the normal
 * stack. Settings and menu clicks do no navigation themselves and are only raised as events for
 * the host page to handle.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.Common
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPageNavBarView : ContentView
	{
        /// <summary>
        /// Raised with no arguments when the settings button is clicked; if nothing subscribes, the
        /// click has no effect.
        /// </summary>
        public delegate void OpenSettingsRequestedEventHandler();
        public event OpenSettingsRequestedEventHandler OpenSettingsRequested;

        /// <summary>
        /// Raised with this view as sender when the menu button is clicked.
        /// </summary>
        public delegate void OpenMenuRequestedEventHandler(object sender, EventArgs e);
        public event OpenMenuRequestedEventHandler OpenMenuRequested;

        public Page ParentPage;

        public MasterPageNavBarView ()
		{
			// Must run before any property below is used, since it creates the named buttons and
			// grid elements they read and write.
			InitializeComponent ();

            BackIsModal = false;
        }
        
        /// <summary>
        /// When true, back pops the modal stack; when false, it pops the normal stack without
        /// animation.
        /// </summary>
        public bool BackIsModal { set; get; }

        public string Description
        {
            get
            {
                return btnDescription.Text;
            }
            set
            {
                btnDescription.Text = value;
            }
        }

        /// <summary>
        /// Switches the description button from image to bold, coloured text, clearing the image
        /// first so only the text shows.
        /// </summary>
        public void RemoveDescriptionButtonImageAndSetText(string TextToSet)
        {
            btnDescription.ImageSource = null;
            btnDescription.FontAttributes = FontAttributes.Bold;
            btnDescription.Text = TextToSet;
            btnDescription.TextColor = Color.FromHex("#39b54a");
        }

        /// <summary>
        /// Gives the bar a white background and turns the separator into a one-unit-high grey line.
        /// </summary>
        public void SetBoxSeparatorBackgroundColor()
        {
            this.gridMain.BackgroundColor = Color.White;
            this.BoxSeparator.BackgroundColor = Color.FromHex("#D3D3D3");
            this.BoxSeparator.HeightRequest = 1;
        }

        public int SetGridRowHeight 
        {
            get
            {
                // Rounds the row's height value to an int, for example 44.5 becomes 44 and 45.5
                // becomes 46; the setter stores the int as an absolute row height.
                return Convert.ToInt32(gridrMain.Height.Value);
            }

            set 
            {
                this.gridrMain.Height = value;
            }
        }

        public bool IsBackVisible
        {
            get
            {
                return btnBack.IsVisible;
            }

            set 
            {
                btnBack.IsVisible = value;
            }
        }
        public bool IsSettingsVisible
        {
            get
            {
                return btnSettings.IsVisible;
            }

            set
            {
                btnSettings.IsVisible = value;
            }
        }
        public bool IsMenuButtonVisible
        {
            get
            {
                return btnMenu.IsVisible;
            }

            set
            {
                btnMenu.IsVisible = value;
            }
        }
        public string SettingsButtonText
        {
            get
            {
                return "";
            }

            set
            {
            }
        }

        async void btnBack_Clicked(object sender, EventArgs e)
        {
            // Uses the Navigation of the page hosting this view, so the bar must sit on a page
            // that was pushed in the matching way.
            if (BackIsModal == true)
                await Navigation.PopModalAsync();
            else
                await Navigation.PopAsync(false);
        }

        void btnSettings_Clicked(object sender, EventArgs e)
        {
            // The null check stops a click with no subscribers from throwing.
            if (this.OpenSettingsRequested != null)
                this.OpenSettingsRequested();
        }

        void btnMenu_Clicked(object sender, EventArgs e)
        {
            if (this.OpenMenuRequested != null)
                this.OpenMenuRequested(this, new EventArgs());
        }
    }
}
