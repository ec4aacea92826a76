using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// Small checks shared by pages.
    /// </summary>
    public static class ReusableItems
    {
        /// <summary>
        /// True when the screen is taller than it is wide. The size of the page on screen is used
        /// once it has been laid out, so a turn of the device is seen; before that the screen size
        /// in App.ScreenWidth/ScreenHeight is used. With neither known it answers false.
        /// </summary>
        public static bool IsPortrait()
        {
            double width = 0;
            double height = 0;
            Page mainPage = Application.Current?.MainPage;
            if (mainPage != null)
            {
                width = mainPage.Width;
                height = mainPage.Height;
            }
            if (width <= 0 || height <= 0)
            {
                width = App.ScreenWidth;
                height = App.ScreenHeight;
            }
            return height > width;
        }
    }
}
