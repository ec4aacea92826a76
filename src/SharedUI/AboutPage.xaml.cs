/*
 * A modal page whose back button pops it off the modal stack. The click handler is attached on
 * appearing, and on disappearing it is detached while the view, stack and button references are
 * released.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.SharedUI
{
	public partial class AboutPage : ContentPage
	{
		public AboutPage ()
		{
			InitializeComponent ();
            // The page style is read from the application-wide resources after the XAML has
            // loaded.
            Style = (Style)App.Current.Resources["DefaultPageStyle"];
		}

        #region ' Protected methods '

        /// <inheritdoc/>>
        protected override void OnAppearing()
        {
            // Paired with the removal in OnDisappearing, so each appearance registers the handler
            // once.
            btnBack.Clicked += btnBack_Clicked;

            base.OnAppearing();
        }

        /// <inheritdoc/>>
        protected override void OnDisappearing()
        {
            // Just in case
            btnBack.Clicked -= btnBack_Clicked;
            // The view is disposed before its content and reference are cleared.
            abtView.Dispose();
            abtView.Content = null;
            abtView = null;
            MainStack.Children.Clear();
            MainStack = null;
            btnBack = null;


            base.OnDisappearing();
        }
        #endregion

        #region ' Private methods'

        private async void btnBack_Clicked(object sender, EventArgs e)
        {
            // Pops whatever modal page is on top of the stack.
            await Navigation.PopModalAsync();
        }


        #endregion

    }
}
