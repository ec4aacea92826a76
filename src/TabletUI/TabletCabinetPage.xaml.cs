/*
 * Builds a tablet master-detail page from its compiled XAML, keeps the login manager it is given
 * and sets the page title.
 */
using Plugin.DeviceInfo;
using Plugin.Fingerprint;
using Plugin.Settings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.TabletUI
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabletCabinetPage : MasterDetailPage
    {
        private ILoginManager iml;
        public TabletCabinetPage(ILoginManager iml)
        {
            InitializeComponent();
            this.iml = iml;
            this.Title = "Tablet Test";
            // Runs after InitializeComponent so any XAML-defined controls already exist.
            InitPageControls();
        }

        private void InitPageControls()
        {

        }
    }
}
