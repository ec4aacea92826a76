/*
 * A list cell for search results whose controls come from the XAML-generated InitializeComponent;
 * when the cell loses its binding context it clears tap commands, removes each of four images'
 * first gesture recognizer, drops image sources and field references, and blanks both labels.
 */
using Xamarin.Forms;

namespace IxbeLio.UI.Search
{
    public partial class SearchPageListViewCell : ViewCell
    {
        public SearchPageListViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Teardown runs only for a null context; a non-null context passes straight to the
            // base handler.
            if (BindingContext == null)
            {
                (imgInfoImage.GestureRecognizers[0] as TapGestureRecognizer).Command = null;
                (imgItemImage.GestureRecognizers[0] as TapGestureRecognizer).Command = null;
                (imgFavoriteImage.GestureRecognizers[0] as TapGestureRecognizer).Command = null;
                (imgStatusImage.GestureRecognizers[0] as TapGestureRecognizer).Command = null;

                // Removes the recognizer at index 0, the same one whose command was just cleared
                // above.
                imgInfoImage.GestureRecognizers.RemoveAt(0);
                imgItemImage.GestureRecognizers.RemoveAt(0);
                imgFavoriteImage.GestureRecognizers.RemoveAt(0);
                imgStatusImage.GestureRecognizers.RemoveAt(0);

                imgInfoImage.Source = null;
                imgItemImage.Source = null;
                imgFavoriteImage.Source = null;
                imgStatusImage.Source = null;

                imgInfoImage = null;
                imgItemImage = null;
                imgFavoriteImage = null;
                imgStatusImage = null;

                lblMain.Text = "";
                lblSecd.Text = "";
            }

            // The base handler runs after the cleanup for both null and non-null contexts.
            base.OnBindingContextChanged();
        }
    }
}
