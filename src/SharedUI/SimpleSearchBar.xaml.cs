/*
 * A search bar view that wraps an entry, a cancel button, a search icon and an optional custom
 * button, and passes their input on as its own events. Handlers are attached only by AddHandlers
 * and detached by RemoveHandlers, so callers must call AddHandlers before any event can fire and
 * later pair it with RemoveHandlers. On iOS a search is raised from the entry's Completed event;
 * on other platforms it comes from the entry's own SearchPressed event. On non-iOS platforms,
 * while the cancel button reads "clear", it shows only when the entry holds non-blank text, and
 * the entry spans both grid columns while the button is hidden.
 */
using IxbeLio.Common;
using System;
using System.CodeDom.Compiler;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.SharedUI
{
    public partial class SimpleSearchBar : ContentView
    {
        #region Events declaration

        /// <summary>
        /// Receives the entry's TextChangedEventArgs unchanged.
        /// </summary>
        public delegate void SearchTextChangedEventHandler(TextChangedEventArgs e);
        public delegate void SearchPressedEventHandler();
        public delegate void CancelPressedEventHandler();
        public delegate void CustomButtonPressedEventHandler();

        public event SearchTextChangedEventHandler SearchTextChanged;
        public event SearchPressedEventHandler SearchPressed;
        public event CancelPressedEventHandler CancelPressed;
        public event CustomButtonPressedEventHandler CustomButton1Pressed;

        #endregion

        #region Variables

        /// <summary>
        /// Backing value for SetKeyboardActionType; the constructor starts it at Search.
        /// </summary>
        private EntryBindableClass.enumKeyBoardToShow _SetKeyboardActionType;

        #endregion

        #region Primary methods

        /// <summary>
        /// Calling this twice subscribes each handler twice, so every event is raised twice.
        /// RemoveHandlers takes the same platform branch to detach the matching search handler.
        /// </summary>
        public void AddHandlers()
        {
            //Set handlers
            if (Device.RuntimePlatform == Device.iOS)
                txtSearch.Completed += txtSearch_Completed;
            else
                txtSearch.SearchPressed += InvokeSearchPressed;

            txtSearch.Focused += txtSearch_Focused;
            txtSearch.Unfocused += txtSearch_Unfocused;
            txtSearch.TextChanged += txtSearch_TextChanged;
            btnCancel.Clicked += btnCancel_Clicked;
            imgSearchTapRecognizer.Tapped += OnTapGestureRecognizerSearch;
            btnCustom1.Clicked += btnCustom1_Clicked;
        }

        public void RemoveHandlers()
        {
            //Remove handler
            if (Device.RuntimePlatform == Device.iOS)
                txtSearch.Completed -= txtSearch_Completed;
            else
                txtSearch.SearchPressed -= InvokeSearchPressed;

            txtSearch.Focused -= txtSearch_Focused;
            txtSearch.Unfocused -= txtSearch_Unfocused;
            txtSearch.TextChanged -= txtSearch_TextChanged;
            btnCancel.Clicked -= btnCancel_Clicked;
            imgSearchTapRecognizer.Tapped -= OnTapGestureRecognizerSearch;
            btnCustom1.Clicked -= btnCustom1_Clicked;
        }

        #endregion

        #region Event handler methods

        void txtSearch_Focused(object sender, FocusEventArgs e)
        {
            // Focus only reveals the button for existing non-blank text; it never hides it. The
            // text comparison is trimmed and case-insensitive, so " Clear " also matches.
            if (Device.RuntimePlatform != Device.iOS)
            {
                string strtext = txtSearch.Text;

                if (!string.IsNullOrWhiteSpace(strtext) && btnCancel.Text.Trim().ToLower() == "clear")
                {
                    btnCancel.IsVisible = true;
                    Grid.SetColumnSpan(txtSearch, 1);
                }
            }
        }

        void txtSearch_Unfocused(object sender, FocusEventArgs e)
        {
            // Unlike focus, this handler settles both states: blank text hides the button and
            // widens the entry to two columns, and any other text shows it at one column.
            if (btnCancel.Text.Trim().ToLower() == "clear" && Device.RuntimePlatform != Device.iOS)
            {
                string strtext = txtSearch.Text;

                if (string.IsNullOrWhiteSpace(strtext))
                {
                    btnCancel.IsVisible = false;
                    Grid.SetColumnSpan(txtSearch, 2);
                }
                else
                {
                    btnCancel.IsVisible = true;
                    Grid.SetColumnSpan(txtSearch, 1);
                }
            }
        }

        void txtSearch_Completed(object sender, EventArgs e)
        {
            InvokeSearchPressed();
        }

        void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (btnCancel.Text.Trim().ToLower() == "clear" && Device.RuntimePlatform != Device.iOS)
            {
                string strtext = txtSearch.Text;

                if (string.IsNullOrWhiteSpace(strtext))
                {
                    btnCancel.IsVisible = false;
                }
                else
                {
                    btnCancel.IsVisible = true;
                }

                // As on unfocus, the entry takes Clear's column back while Clear is hidden.
                Grid.SetColumnSpan(txtSearch, btnCancel.IsVisible ? 1 : 2);
            }

            // Raised on every platform and for any button text, after the layout update above.
            SearchTextChanged?.Invoke(e);
        }

        void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Setting Text writes to the entry, so clearing non-empty text fires TextChanged. With
            // handlers attached, SearchTextChanged is therefore raised before CancelPressed.
            Text = "";
            btnCancel.IsVisible = false;
            CancelPressed?.Invoke();
        }

        #endregion

        #region Custom methods

        public SimpleSearchBar()
        {
            InitializeComponent();

            // This goes through the property setter, which builds the entry's binding context. It
            // must run after InitializeComponent, which creates txtSearch.
            SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Search.ToString();
        }

        /// <summary>
        /// With the default true the entry takes focus; false removes focus.
        /// </summary>
        public void SetFocusOnEntry(bool IsFocused = true)
        {
            if (IsFocused)
            {
                txtSearch.Focus();
            }
            else
            {
                txtSearch.Unfocus();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The button shows only for non-blank text. A whitespace value such as "  " is still
        /// stored but hides the button.
        /// </summary>
        public string CustomButton1Text
        {
            set
            {
                btnCustom1.Text = value;

                if (string.IsNullOrWhiteSpace(value))
                    btnCustom1.IsVisible = false;
                else
                    btnCustom1.IsVisible = true;
            }
            get { return btnCustom1.Text; }
        }

        public string SetKeyboardActionType
        {
            set
            {
                // Matching is trimmed and case-insensitive, so " Go " selects Go, and any
                // unrecognised word falls back to Default.
                switch (value.Trim().ToLower())
                {
                    case "go":
                        _SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Go;
                        break;
                    case "search":
                        _SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Search;
                        break;
                    case "done":
                        _SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Done;
                        break;
                    case "default":
                        _SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Default;
                        break;
                    default:
                        _SetKeyboardActionType = EntryBindableClass.enumKeyBoardToShow.Default;
                        break;
                }

                // Each set replaces the entry's binding context with a new object that hides the
                // border and carries the chosen keyboard type.
                txtSearch.BindingContext = new EntryBindableClass
                {
                    ShowBorder = false,
                    KeyBoardToShow = _SetKeyboardActionType
                };
            }
            // Returns the enum name, such as "Go", not the string that was assigned.
            get { return _SetKeyboardActionType.ToString(); }
        }

        #endregion

        #region Search

        private void OnTapGestureRecognizerSearch(object sender, EventArgs args)
        {
            InvokeSearchPressed();
        }

        public string Text
        {
            set { txtSearch.Text = value; }
            get { return txtSearch.Text; }
        }

        public string Placeholder
        {
            set { txtSearch.Placeholder = value; }
            get { return txtSearch.Placeholder; }
        }

        /// <summary>
        /// A search icon tap, iOS Completed and the entry's SearchPressed on other platforms all
        /// raise this one event.
        /// </summary>
        private void InvokeSearchPressed()
        {
            SearchPressed?.Invoke();
        }

        #endregion

        #region Custom Button 1

        /// <summary>
        /// Raised whenever the button is clicked; CustomButton1Text only controls whether the
        /// button is visible.
        /// </summary>
        void btnCustom1_Clicked(object sender, EventArgs e)
        {
            CustomButton1Pressed?.Invoke();
        }

        #endregion
    }
}
