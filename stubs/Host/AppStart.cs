// Stands in for the phone platform's launcher activity: it creates the app.
using Xamarin.Forms;

namespace PhoneStandIn
{
    static class AppStart
    {
        public static Application Create()
        {
            // A fresh phone: the split view an earlier app in this process set is not this one's.
            IxbeLio.App.IsSplitView = false;
            return new IxbeLio.App();
        }
    }
}
