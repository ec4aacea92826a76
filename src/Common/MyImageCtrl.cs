/*
 * Image subclass that adds nothing beyond an empty parameterless constructor.
 */
using Xamarin.Forms;

namespace IxbeLio.Common
{
    public class MyImageCtrl : Image
    {
        public MyImageCtrl()
        {
        }
    }
}
