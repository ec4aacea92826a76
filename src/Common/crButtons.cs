using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// A Button a platform renderer draws without its native border and shadow; here it is a
    /// plain Button.
    /// </summary>
    public class crButton : Button
    {
    }

    /// <summary>
    /// A Button with no inner padding, so an image or short text sits tight in a nav bar.
    /// </summary>
    public class crButtonNoPadding : Button
    {
        public crButtonNoPadding()
        {
            Padding = new Thickness(0);
        }
    }

    /// <summary>
    /// A Button for menu rows, whose text a platform renderer puts at the left edge (Forms has
    /// no text alignment for a Button); here it is a plain Button.
    /// </summary>
    public class crButtonAlignTextLeft : Button
    {
    }

    /// <summary>
    /// A Button that carries the row it belongs to as its BindingContext, so a Clicked handler
    /// can find the row from the sender.
    /// </summary>
    public class ExtendedButton : Button
    {
    }
}
