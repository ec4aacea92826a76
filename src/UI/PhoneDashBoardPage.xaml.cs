using Xamarin.Forms;

namespace IxbeLio.UI
{
    public partial class PhoneDashBoardPage : ContentPage
    {
        public PhoneDashBoardPage()
        {
            // Builds the page from its XAML markup; named controls are unset until this runs.
            InitializeComponent();
        }
    }
}
