using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MR.Gestures;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
    /// <summary>
    /// Base of the gesture-driven view models. The page binds its gesture commands here; each
    /// command hands the gesture's event args to the matching virtual On* method, which derived
    /// view models override.
    /// </summary>
    public class CustomEventArgsViewModel : INotifyPropertyChanged
    {
        public CustomEventArgsViewModel()
        {
            TappedCommand = new Command<TapEventArgs>(OnTapped);
            DoubleTappedCommand = new Command<TapEventArgs>(OnDoubleTapped);
            SwipedCommand = new Command<SwipeEventArgs>(OnSwiped);
        }

        public ICommand TappedCommand { get; protected set; }
        public ICommand DoubleTappedCommand { get; protected set; }
        public ICommand SwipedCommand { get; protected set; }

        protected virtual void OnTapped(TapEventArgs e)
        {
        }

        protected virtual void OnDoubleTapped(TapEventArgs e)
        {
        }

        protected virtual void OnSwiped(SwipeEventArgs e)
        {
        }

        protected virtual void OnPanning(PanEventArgs e)
        {
        }

        protected virtual void OnPinching(PinchEventArgs e)
        {
        }

        protected virtual void OnRotating(RotateEventArgs e)
        {
        }

        /// <summary>
        /// Equal values leave the field untouched and raise no notice.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
