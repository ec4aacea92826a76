/*
 * Modal picker page: items assigned through ListItemSource fill the list, tapping one raises
 * ItemSelected with it and closes the page, and cancel closes it without raising the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.SharedUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyPickerPage : ContentPage
    {
        public MyPickerPage()
        {
            InitializeComponent();
        }

        public event ItemSelectedEventHandler ItemSelected;
        public delegate void ItemSelectedEventHandler(object SelectedItem);

        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from closing is caught and ignored, so cancel never throws.
                await Navigation.PopModalAsync(false);
            }
            catch (Exception)
            {
            }
        }

        private async void lstMain_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (lstMain.SelectedItem != null )
            {
                // Handlers run before the page is popped.
                ItemSelected?.Invoke(lstMain.SelectedItem);
                await Navigation.PopModalAsync();
            }
        }

        public IEnumerable<object> ListItemSource
        {
            // Returns null when the source is not an IEnumerable<object>, for example a List<int>.
            get { return lstMain.ItemsSource as IEnumerable<object>; }
            set { this.lstMain.ItemsSource = value; }
        }
    }
}
