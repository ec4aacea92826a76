/*
 * A favorites list cell that, once its binding context is cleared, detaches its four images' tap
 * commands, recognizers and sources and blanks both labels.
 */
namespace IxbeLio.UI.Favorites
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    public partial class FavoriteListViewCell : ViewCell
    {
        public FavoriteListViewCell()
        {
            this.InitializeComponent();
        }
        
        protected override void OnBindingContextChanged()
        {
            // Teardown runs only when the context becomes null; a non-null context goes straight
            // to the base call.
            if(this.BindingContext == null)
            {
                ((TapGestureRecognizer) this.imgInfoImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer) this.imgItemImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer) this.imgFavoriteImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer) this.imgStatusImage.GestureRecognizers[0]).Command = null;

                // Each image must hold its tap recognizer at index zero, matching the casts above.
                this.imgInfoImage.GestureRecognizers.RemoveAt(0);
                this.imgItemImage.GestureRecognizers.RemoveAt(0);
                this.imgFavoriteImage.GestureRecognizers.RemoveAt(0);
                this.imgStatusImage.GestureRecognizers.RemoveAt(0);
                
                this.imgInfoImage.Source = null;
                this.imgItemImage.Source = null;
                this.imgFavoriteImage.Source = null;
                this.imgStatusImage.Source = null;

                this.imgInfoImage = null;
                this.imgItemImage = null;
                this.imgFavoriteImage = null;
                this.imgStatusImage = null;
                this.lblMain.Text = "";
                this.lblSec.Text = "";
            }
            
            // The base handler runs in every case, after any teardown.
            base.OnBindingContextChanged();
        }
    }
}
