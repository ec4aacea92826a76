/*
 * Defines list cells and a list view for cabinet items in Xamarin.Forms. CabinetPageListViewCell
 * turns a tap on its image into an InfoRequested event that carries the cell's bound cabinet
 * model. CabinetViewCell exposes two bindable strings, and NativeListView2 holds a bindable item
 * collection. Its two selection events fire only when a caller invokes the matching Notify method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IxbeLio.UI;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace IxbeLio.UI.CabinetUI
{
    public partial class CabinetPageListViewCell : ViewCell
    {
        public delegate void InfoRequestedEventHandler(global::Cabinet.Portable.Models.CabinetModel SelectedCabinet);
        public event InfoRequestedEventHandler InfoRequested;

        public CabinetPageListViewCell()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Sender must be an Image, or the cast throws, the outer catch swallows it and no event is
        /// raised. Exceptions thrown by InfoRequested handlers are swallowed as well.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            try
            {
                Image img = (Image)sender;
                try
                {
                    // A binding context that is not a CabinetModel becomes null here, so handlers
                    // must accept a null cabinet.
                    var model = this.BindingContext as global::Cabinet.Portable.Models.CabinetModel;
                    this.InfoRequested?.Invoke(model);
                }
                catch (Exception)
                { }

            }
            catch (Exception)
            { }

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }

    public class CabinetViewCell : ViewCell
    {
        /// <summary>
        /// Both properties default to an empty string, not null, so unbound cells read "" from
        /// them.
        /// </summary>
        public static readonly BindableProperty NameProperty = BindableProperty.Create(propertyName: "Name", returnType: typeof(string), declaringType: typeof(CabinetViewCell), defaultValue: "");
        public string Name
        {
            get { return (string)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public static readonly BindableProperty ImageFilenameProperty = BindableProperty.Create(propertyName: "ImageFilename", returnType: typeof(string), declaringType: typeof(CabinetViewCell), defaultValue: "");
        public string ImageFilename
        {
            get { return (string)GetValue(ImageFilenameProperty); }
            set { SetValue(ImageFilenameProperty, value); }
        }
    }

    public class NativeListView2 : ListView
    {
        /// <summary>
        /// The default list is created once for this static field, so every instance without its
        /// own Items shares that same list.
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
        /// This declaration hides ListView's ItemSelected, so handlers attached through a
        /// NativeListView2 reference see only NotifyItemSelected calls.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public void NotifyItemSelected(object item, int selectedItemIndex)
        {
            if (this.ItemSelected != null)
            {
                this.ItemSelected(this, new SelectedItemChangedEventArgs(item, selectedItemIndex));
            }
        }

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
