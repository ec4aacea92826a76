/*
 * Tablet dashboard content page whose constructor only loads its compiled XAML layout.
 */
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.TabletUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabletDashBoardPage : ContentPage
    {
        public TabletDashBoardPage()
        {
            InitializeComponent();
        }
    }
}
