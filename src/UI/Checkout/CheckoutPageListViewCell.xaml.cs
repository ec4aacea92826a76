/*
 * A list view cell that, once its binding context becomes null, unhooks tap commands and gesture
 * recognizers from its three images, clears their image sources and its labels, then runs the base
 * handling.
 */
using Xamarin.Forms;

namespace IxbeLio.UI.Checkout
{
	public partial class CheckoutPageListViewCell : ViewCell
	{
		public CheckoutPageListViewCell()
		{
			InitializeComponent();
		}

		protected override void OnBindingContextChanged()
		{
			// A non-null context skips all of this cleanup.
			if (BindingContext == null)
			{
				((TapGestureRecognizer)imgInfoImage.GestureRecognizers[0]).Command = null;
				((TapGestureRecognizer)imgItemImage.GestureRecognizers[0]).Command = null;
				((TapGestureRecognizer)imgFavoriteImage.GestureRecognizers[0]).Command = null;
				// Index zero is the same tap recognizer whose command was just cleared, so each
				// image loses that one recognizer.
				imgInfoImage.GestureRecognizers.RemoveAt(0);
				imgItemImage.GestureRecognizers.RemoveAt(0);
				imgFavoriteImage.GestureRecognizers.RemoveAt(0);
				imgInfoImage.Source = null;
				imgItemImage.Source = null;
				imgFavoriteImage.Source = null;
				imgInfoImage = null;
				imgItemImage = null;
				imgFavoriteImage = null;
				lblTitle.Text = "";
				lblFromUserName.Text = "";
				lblStatus.Text = "";
			}

			base.OnBindingContextChanged();
		}
	}
}
