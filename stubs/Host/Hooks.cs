// Stands in for the phone platform's camera, browser and touch screen, through the hooks the
// package stand-ins (stubs/Plugins, stubs/MR.Gestures) leave for it.
using System;
using System.IO;
using Xamarin.Forms;

namespace PhoneStandIn
{
    static class Hooks
    {
        static PhoneHost current;
        static bool installed;

        public static void Install(PhoneHost host)
        {
            current = host;
            if (installed)
                return;
            installed = true;
            // A link the app opens reaches no browser here; it is only reported as a notice,
            // whereas Xamarin.Essentials' Launcher hands it to the phone's browser.
            Xamarin.Essentials.Launcher.OpenRequested += url => current?.Notice("opened link: " + url);
        }

        public static string NextPicture(string path)
        {
            if (!File.Exists(path))
                return "no file " + path;
            Plugin.Media.CrossMedia.NextPicturePath = path;
            return "the camera and the photo picker return " + path + " next";
        }

        /// <summary>A gesture on the page on screen (MR.Gestures pages only).</summary>
        public static string PageGesture(PhoneHost host, string gesture)
        {
            if (!(host.VisiblePageOnMain() is MR.Gestures.ContentPage page))
                return "this page does not take gestures";
            switch (gesture)
            {
                case "tap":
                    page.SendTapped();
                    return "";
                case "doubletap":
                    page.SendDoubleTapped();
                    return "";
                case "swipe left":
                    page.SendSwiped(MR.Gestures.Direction.Left);
                    return "";
                case "swipe right":
                    page.SendSwiped(MR.Gestures.Direction.Right);
                    return "";
                case "swipe up":
                    page.SendSwiped(MR.Gestures.Direction.Up);
                    return "";
                case "swipe down":
                    page.SendSwiped(MR.Gestures.Direction.Down);
                    return "";
            }
            return "swipe left|right|up|down";
        }
    }
}
