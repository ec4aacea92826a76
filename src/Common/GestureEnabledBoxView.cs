using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// A BoxView laid over a list row (transparent) for a platform renderer to take gestures on;
    /// here it is a plain BoxView.
    /// </summary>
    public class GestureEnabledBoxView : BoxView
    {
    }
}
