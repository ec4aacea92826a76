// Stands in for the phone platform's launcher activity: it creates the app.
using Xamarin.Forms;

namespace PhoneStandIn
{
	static class AppStart
	{
		public static Application Create() => new IxbeLio.App();
	}
}
