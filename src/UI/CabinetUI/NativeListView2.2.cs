using System;
using System.Collections;
using System.Collections.Generic;

using Xamarin.Forms;

namespace IxbeLio.UI.CabinetUI
{
    public class NativeListView2 : ListView
    {
        /// <summary>
        /// The default List is created once and shared by every instance that never sets Items.
        /// </summary>
        public static readonly BindableProperty ItemsProperty =
BindableProperty.Create(
               propertyName: "Items",
               returnType: typeof(IEnumerable<object>),
               declaringType: typeof(NativeListView2),
               defaultValue: new List<object>());

        public IEnumerable<object> Items
        {
            get => (IEnumerable<object>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        /// <summary>
        /// Hides ListView.ItemSelected, so handlers attached through a ListView reference never
        /// receive these raises.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        /// <summary>
        /// Only raises the event; SelectedItem is never changed here.
        /// </summary>
        public void NotifyItemSelected(object item, int selectedItemIndex)
        {
            if (this.ItemSelected != null)
            {
                this.ItemSelected(this, new SelectedItemChangedEventArgs(item, selectedItemIndex));
            }
        }

        /// <summary>
        /// Separate from ItemSelected so tapping a row's info icon is distinguishable from
        /// selecting the row.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> InfoItemSelected;

        public void NotifyInfoItemSelected(object item, int selectedItemIndex)
        {
            if (this.InfoItemSelected != null)
            {
                this.InfoItemSelected(this, new SelectedItemChangedEventArgs(item, selectedItemIndex));
            }
        }
    }
}
