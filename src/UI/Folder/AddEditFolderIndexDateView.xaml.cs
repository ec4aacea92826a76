/*
 * Shows a named index and a date in a list cell, pairing a label with a date picker whose choice
 * appears in a second label. Bindable-property change callbacks push bound values into the XAML
 * controls, and picking a date writes the short-date text back to sDateValue, which flows out
 * through its two-way binding.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Folder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditFolderIndexDateView : ViewCell
    {
        public AddEditFolderIndexDateView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The date is kept as text, not a DateTime; the empty-string default means no date.
        /// </summary>
        public static readonly BindableProperty sDateValueProperty =
            BindableProperty.Create("sDateValue", typeof(string), typeof(AddEditFolderIndexDateView), "", BindingMode.TwoWay, propertyChanged: sDateValuePropertyChanged);
        public string sDateValue
        {
            get { return (string)GetValue(sDateValueProperty); }
            set { SetValue(sDateValueProperty, value); }
        }

        public static readonly BindableProperty IndexNameProperty =
            BindableProperty.Create("IndexName", typeof(string), typeof(AddEditFolderIndexDateView), "", BindingMode.TwoWay, propertyChanged: IndexNamePropertyChanged);
        public string IndexName
        {
            get { return (string)GetValue(IndexNameProperty); }
            set { SetValue(IndexNameProperty, value); }
        }

        /// <summary>
        /// Colours only the index label, not the date label.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(AddEditFolderIndexDateView), Color.Black, BindingMode.TwoWay, propertyChanged: TextColorPropertyChanged);
        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        private static void sDateValuePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            AddEditFolderIndexDateView datePickerView = (AddEditFolderIndexDateView)bindable;
            // Non-empty text is parsed by Convert.ToDateTime under the current culture and shown
            // in short-date form; null, empty text or an unset picker clears the label instead.
            if (datePickerView.theDate != null && newValue != null && !String.IsNullOrEmpty(newValue.ToString()))
            {
                datePickerView.theDate.Date = Convert.ToDateTime(newValue);
                datePickerView.theDateLabel.Text = Convert.ToDateTime(newValue).ToString("d");
            } else { 
                datePickerView.theDateLabel.Text = "";
            }
        }

        private static void IndexNamePropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ((AddEditFolderIndexDateView)bindable).lblIndex.Text = newValue.ToString();
        }

        private static void TextColorPropertyChanged(BindableObject bindable, Object oldValue, Object newValue)
        {
            ((AddEditFolderIndexDateView)bindable).lblIndex.TextColor = (Color)newValue;
        }

        void Handle_Unfocused(object sender, FocusEventArgs e)
        {
            DateTime d = ((DatePicker)sender).Date;
        }

        /// <summary>
        /// Both the cell tap and the button focus the picker, so either gesture leads to date
        /// selection.
        /// </summary>
        void Handle_Tapped(object sender, EventArgs e)
        {
            theDate.Focus();
        }

        void ShowDatePickerButtonClicked(object sender, System.EventArgs ea)
        {
            theDate.Focus();
        }

        void Handle_DateSelected(object sender, DateChangedEventArgs e)
        {
            theDateLabel.Text = e.NewDate.ToString("d");
            // Setting this fires sDateValuePropertyChanged, which parses the text back into the
            // picker, so the value round-trips only through the current culture's short-date
            // pattern.
            sDateValue = e.NewDate.ToString("d");
        }
    }
}
