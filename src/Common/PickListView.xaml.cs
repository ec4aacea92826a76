/*
 * Wraps a list control as a reusable picker: callers supply items through SetItems and subscribe
 * to ItemSelected, which receives the tapped item's position in the current items source.
 */
using System.Collections;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickListView : ContentView
    {
        public PickListView()
        {
            InitializeComponent();
        }

        public delegate void ItemSelectedEventHandler(int IndexPicked);

        public event ItemSelectedEventHandler ItemSelected;

        public void SetItems(IEnumerable ItemsList)
        {
            lstPicker.ItemsSource = ItemsList;
        }

        void lstPicker_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (ItemSelected != null)
            {
                IEnumerable itms = lstPicker.ItemsSource;
                List<string> itmlst = new List<string>();
                foreach (object itm in itms)
                {
                    itmlst.Add(itm.ToString());
                }
                // Items are matched by their ToString text, so equal texts report the first
                // match's index; tapping the second "A" in A, B, A gives 0.
                ItemSelected(itmlst.IndexOf(e.Item.ToString()));
            }
        }
    }
}
