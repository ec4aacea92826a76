/*
 * A list cell built from compiled XAML. When its binding context becomes null, it detaches the tap
 * commands and first gesture recognizers from its four images, clears their sources, drops the
 * field references and blanks both labels before the base class reacts.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FolderListViewCell : ViewCell
    {
        public FolderListViewCell ()
        {
            // Creates the elements named in the XAML, so imgInfoImage and the other fields hold
            // values only after this call.
            InitializeComponent();
        }

        ~FolderListViewCell()
        {

        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                // Teardown runs only when the cell is unbound. Each image must have a
                // TapGestureRecognizer at index 0, or the cast or index throws.
                if (BindingContext == null)
                {
                    ((TapGestureRecognizer)imgInfoImage.GestureRecognizers[0]).Command = null;
                    ((TapGestureRecognizer)imgFolderImage.GestureRecognizers[0]).Command = null;
                    ((TapGestureRecognizer)imgFavoriteImage.GestureRecognizers[0]).Command = null;
                    ((TapGestureRecognizer)imgStatusImage.GestureRecognizers[0]).Command = null;

                    // Only the recognizer at index 0 is removed from each image, after its command
                    // was cleared above.
                    imgInfoImage.GestureRecognizers.RemoveAt(0);
                    imgFolderImage.GestureRecognizers.RemoveAt(0);
                    imgFavoriteImage.GestureRecognizers.RemoveAt(0);
                    imgStatusImage.GestureRecognizers.RemoveAt(0);

                    imgInfoImage.Source = null;
                    imgFolderImage.Source = null;
                    imgFavoriteImage.Source = null;
                    imgStatusImage.Source = null;

                    // Nothing in this class reassigns these fields afterwards, so they stay null
                    // from here on.
                    imgInfoImage = null;
                    imgFolderImage = null;
                    imgFavoriteImage = null;
                    imgStatusImage = null;

                    lblMain.Text = "";
                    lblSecd.Text = "";
                }

                // Reached only if no step above threw. Any exception is swallowed by the empty
                // catch, and this base call is then skipped.
                base.OnBindingContextChanged();
            }
            catch (Exception)
            {
            }
        }
    }
}
