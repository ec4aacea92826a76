using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// An Entry that carries a Tag, so a TextChanged handler can find the row (index or segment)
    /// the text belongs to from the sender.
    /// </summary>
    public class TextBox : Entry
    {
        public static readonly BindableProperty TagProperty =
            BindableProperty.Create(nameof(Tag), typeof(object), typeof(TextBox), null);

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
    }
}
