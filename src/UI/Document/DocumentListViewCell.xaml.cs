/*
 * Releases the cell's views when its binding context is cleared: it detaches and removes each
 * image's first tap recognizer, clears image sources, drops the image fields and empties the main
 * label, then lets the base class handle the change.
 */
using Xamarin.Forms;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Runtime.CompilerServices;

namespace IxbeLio.UI.Document
{
    public partial class DocumentListViewCell : ViewCell
    {
        public DocumentListViewCell()
        {
            // Builds the controls declared in the paired XAML, including the five images and
            // lblMain that the cleanup below uses.
            InitializeComponent();
        }


        //************************************************
        // binding context changed
        //************************************************
        protected override void OnBindingContextChanged()
        {
            // A non-null context skips all cleanup and goes straight to the base call.
            if (BindingContext == null) // when this view is being recycled
            {
                ((TapGestureRecognizer)imgInfoImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer)imgDocImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer)imgFavoriteImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer)imgStatusImage.GestureRecognizers[0]).Command = null;
                ((TapGestureRecognizer)imgAttachImage.GestureRecognizers[0]).Command = null;

                // Each Command is cleared before its recognizer at index 0 is removed; the casts
                // above require that index to hold a TapGestureRecognizer.
                imgInfoImage.GestureRecognizers.RemoveAt(0);
                imgDocImage.GestureRecognizers.RemoveAt(0);
                imgFavoriteImage.GestureRecognizers.RemoveAt(0);
                imgStatusImage.GestureRecognizers.RemoveAt(0);
                imgAttachImage.GestureRecognizers.RemoveAt(0);

                imgInfoImage.Source = null;
                imgDocImage.Source = null;
                imgFavoriteImage.Source = null;
                imgStatusImage.Source = null;
                imgAttachImage.Source = null;

                // Nulling the fields drops this cell's own references to the image views.
                imgInfoImage = null;
                imgDocImage = null;
                imgFavoriteImage = null;
                imgStatusImage = null;
                imgAttachImage = null;

                lblMain.Text = "";
            }

            // Runs after any cleanup, for both null and non-null contexts.
            base.OnBindingContextChanged();
        }
    }
}
