/*
 * Code-behind for a XAML content view; the constructor only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MIRADEXCustomView : ContentView
    {
        public MIRADEXCustomView()
        {
            InitializeComponent();
        }
    }
}
