/*
 * A list cell whose layout comes from compiled XAML; when its binding context is cleared, it
 * detaches the tap commands from its four images, removes their recognizers, drops image sources
 * and field references, and blanks its three labels.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Workflow
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkflowListViewCell : ViewCell
    {
        public WorkflowListViewCell()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            if (BindingContext == null)
            {
                ((TapGestureRecognizer)(imgInfoImage.GestureRecognizers[0])).Command = null;
                ((TapGestureRecognizer)(imgItemImage.GestureRecognizers[0])).Command = null;
                ((TapGestureRecognizer)(imgFavoriteImage.GestureRecognizers[0])).Command = null;
                ((TapGestureRecognizer)(imgStatusImage.GestureRecognizers[0])).Command = null;

                // Commands are cleared before the recognizers are removed, so no removed
                // recognizer still points at a command.
                imgInfoImage.GestureRecognizers.RemoveAt(0);
                imgItemImage.GestureRecognizers.RemoveAt(0);
                imgFavoriteImage.GestureRecognizers.RemoveAt(0);
                imgStatusImage.GestureRecognizers.RemoveAt(0);

                imgInfoImage.Source = null;
                imgItemImage.Source = null;
                imgFavoriteImage.Source = null;
                imgStatusImage.Source = null;

                // Once these fields are null, a second null context would throw a
                // NullReferenceException at the casts above.
                imgInfoImage = null;
                imgItemImage = null;
                imgFavoriteImage = null;
                imgStatusImage = null;

                lblTitle.Text = "";
                lblFromUserName.Text = "";
                lblStatus.Text = "";
            }

            // The base call comes last, after the teardown.
            base.OnBindingContextChanged();
        }
    }
}
