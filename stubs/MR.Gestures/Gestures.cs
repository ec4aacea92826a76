// Stand-in for the MR.Gestures package: a ContentPage whose bindable TappedCommand,
// DoubleTappedCommand and SwipedCommand receive the gesture's event args, and the event-args types
// the app's view models read. There is no touch screen here: the phone stand-in delivers a gesture by
// calling SendTapped, SendDoubleTapped or SendSwiped on the page.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace MR.Gestures
{
    public enum Direction
    {
        Left,
        Right,
        Up,
        Down
    }

    /// <summary>
    /// TapEventArgs is empty in this stub, while the MR.Gestures class carries the touch positions
    /// and the number of taps.
    /// </summary>
    public class TapEventArgs : EventArgs
    {
    }

    public class SwipeEventArgs : EventArgs
    {
        public SwipeEventArgs(Direction direction)
        {
            Direction = direction;
        }

        public Direction Direction { get; }
    }

    public class PanEventArgs : EventArgs
    {
        public Point TotalDistance { get; set; }
        public Point DeltaDistance { get; set; }
    }

    public class PinchEventArgs : EventArgs
    {
        public double DeltaScale { get; set; }
        public Point Center { get; set; }
    }

    public class RotateEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Only tap, double-tap and swipe commands exist in this stub; the MR.Gestures ContentPage also
    /// offers long-press, pan, pinch and rotate commands and events.
    /// </summary>
    public class ContentPage : Xamarin.Forms.ContentPage
    {
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ContentPage));

        public static readonly BindableProperty DoubleTappedCommandProperty =
            BindableProperty.Create(nameof(DoubleTappedCommand), typeof(ICommand), typeof(ContentPage));

        public static readonly BindableProperty SwipedCommandProperty =
            BindableProperty.Create(nameof(SwipedCommand), typeof(ICommand), typeof(ContentPage));

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public ICommand DoubleTappedCommand
        {
            get { return (ICommand)GetValue(DoubleTappedCommandProperty); }
            set { SetValue(DoubleTappedCommandProperty, value); }
        }

        public ICommand SwipedCommand
        {
            get { return (ICommand)GetValue(SwipedCommandProperty); }
            set { SetValue(SwipedCommandProperty, value); }
        }

        public void SendTapped()
        {
            Execute(TappedCommand, new TapEventArgs());
        }

        public void SendDoubleTapped()
        {
            Execute(DoubleTappedCommand, new TapEventArgs());
        }

        public void SendSwiped(Direction direction)
        {
            Execute(SwipedCommand, new SwipeEventArgs(direction));
        }

        static void Execute(ICommand command, EventArgs args)
        {
            if (command != null && command.CanExecute(args))
            {
                command.Execute(args);
            }
        }
    }
}
