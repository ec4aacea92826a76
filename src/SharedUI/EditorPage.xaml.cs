/*
 * Xamarin.Forms page around one note editor that focuses the editor whenever shown, exposes its
 * text through NoteText, and forwards the editor's Completed event as TextCompleted.
 */
using Xamarin.Forms;

namespace IxbeLio.SharedUI
{
    public partial class EditorPage : ContentPage
    {
        public delegate void TextCompletedEventHandler();
        public event TextCompletedEventHandler TextCompleted;

        public EditorPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the cursor returns to the note each time the page is
            // shown.
            txtNote.Focus();
        }

        public string NoteText
        {
            get => txtNote.Text;
            set => txtNote.Text = value;
        }
        void TxtNote_Completed(object sender, System.EventArgs e)
        {
            // The event is null without subscribers; this check avoids a NullReferenceException.
            if (TextCompleted != null)
                TextCompleted.Invoke();
        }
        void btnOk_Clicked(object sender, System.EventArgs e) { }
        void btnCancel_Clicked(object sender, System.EventArgs e) { }
    }
}
