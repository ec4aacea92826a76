using System;
using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// The text box of SimpleSearchBar. Pressing the keyboard's action key (Completed) raises
    /// SearchPressed. When its BindingContext is an EntryBindableClass, the keyboard's action key
    /// is the one KeyBoardToShow names; ShowBorder is left to a platform renderer.
    /// </summary>
    public class CustomSearchEntry : Entry
    {
        public event Action SearchPressed;

        public CustomSearchEntry()
        {
            Completed += CustomSearchEntry_Completed;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            EntryBindableClass look = BindingContext as EntryBindableClass;
            if (look == null)
                return;

            switch (look.KeyBoardToShow)
            {
                case EntryBindableClass.enumKeyBoardToShow.Go:
                    ReturnType = ReturnType.Go;
                    break;
                case EntryBindableClass.enumKeyBoardToShow.Search:
                    ReturnType = ReturnType.Search;
                    break;
                case EntryBindableClass.enumKeyBoardToShow.Done:
                    ReturnType = ReturnType.Done;
                    break;
                default:
                    ReturnType = ReturnType.Default;
                    break;
            }
        }

        private void CustomSearchEntry_Completed(object sender, EventArgs e)
        {
            SearchPressed?.Invoke();
        }
    }
}
