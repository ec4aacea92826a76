/*
 * Defines the row cell for the cabinet information list, with its layout compiled from XAML at
 * build time; its appearing and disappearing overrides only pass through to the base ViewCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MR.Gestures;
namespace IxbeLio.UI.CabinetUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CabinetInformationPageListViewCell : ViewCell
    {
        public CabinetInformationPageListViewCell()
        {
            InitializeComponent();
        }

        ~CabinetInformationPageListViewCell()
        {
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
}
