/*
 * Builds in code a full-size translucent white cover holding a centred green activity indicator
 * and a message label. A single tap on the cover is turned into the TapOutRequested event. Two
 * bindable properties drive the indicator's visibility and the label's text through their change
 * callbacks. The constructor seeds both controls from the property defaults, because those
 * callbacks run only when a value changes.
 */
using System;
using Xamarin.Forms;

namespace IxbeLio.SharedUI
{
    /// <summary>
    /// The overlay a page shows over itself while it waits: a dimmed cover with an activity
    /// indicator and a message. A tap on the cover raises TapOutRequested, which pages use to
    /// cancel the request they are waiting for. The tap is wired when the view is made;
    /// RemoveHandlers unwires it and AddHandlers wires it again (at most once).
    /// </summary>
    public class TapOutView : ContentView
    {
        public event Action TapOutRequested;

        /// <summary>
        /// Defaults to "Loading.". The callback copies each new value straight into lblMessage, so
        /// the label follows the property after construction.
        /// </summary>
        public static readonly BindableProperty TapOutMessageProperty =
            BindableProperty.Create(nameof(TapOutMessage), typeof(string), typeof(TapOutView), "Loading.",
                propertyChanged: (bindable, oldValue, newValue) => ((TapOutView)bindable).lblMessage.Text = (string)newValue);

        /// <summary>
        /// Defaults to true. The callback shows or hides the indicator, which keeps running either
        /// way because IsRunning is never changed.
        /// </summary>
        public static readonly BindableProperty IsTapOutActivityIndicatorVisibleProperty =
            BindableProperty.Create(nameof(IsTapOutActivityIndicatorVisible), typeof(bool), typeof(TapOutView), true,
                propertyChanged: (bindable, oldValue, newValue) => ((TapOutView)bindable).actIndicator.IsVisible = (bool)newValue);

        private readonly ActivityIndicator actIndicator;
        private readonly Label lblMessage;
        private readonly TapGestureRecognizer tapRecognizer;
        private bool handlersAdded;

        public TapOutView()
        {
            // IsVisible here and Text below read the properties while they still hold their
            // defaults, true and "Loading.", since no callback has run yet.
            actIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = IsTapOutActivityIndicatorVisible,
                Color = Color.FromHex("#39b54a"),
                HorizontalOptions = LayoutOptions.Center
            };
            lblMessage = new Label
            {
                Text = TapOutMessage,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            // FromRgba(1, 1, 1, 0.7) is white at 70% opacity, so the page stays faintly visible
            // underneath.
            Grid grdMain = new Grid
            {
                BackgroundColor = Color.FromRgba(1.0, 1.0, 1.0, 0.7),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            grdMain.Children.Add(new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { actIndicator, lblMessage }
            });

            // The recognizer is attached to the grid that fills the view, and one tap is enough to
            // fire it.
            tapRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            grdMain.GestureRecognizers.Add(tapRecognizer);

            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Content = grdMain;

            // The tap is wired last, after the recognizer exists. Setting handlersAdded here makes
            // a later AddHandlers call do nothing, so a tap never raises the event twice.
            AddHandlers();
        }

        public string TapOutMessage
        {
            get { return (string)GetValue(TapOutMessageProperty); }
            set { SetValue(TapOutMessageProperty, value); }
        }

        public bool IsTapOutActivityIndicatorVisible
        {
            get { return (bool)GetValue(IsTapOutActivityIndicatorVisibleProperty); }
            set { SetValue(IsTapOutActivityIndicatorVisibleProperty, value); }
        }

        public void AddHandlers()
        {
            if (handlersAdded)
                return;
            tapRecognizer.Tapped += TapRecognizer_Tapped;
            handlersAdded = true;
        }

        /// <summary>
        /// In C#, removing a handler that is not attached does nothing, so calling this twice is
        /// harmless. Clearing the flag lets AddHandlers attach the handler again.
        /// </summary>
        public void RemoveHandlers()
        {
            tapRecognizer.Tapped -= TapRecognizer_Tapped;
            handlersAdded = false;
        }

        private void TapRecognizer_Tapped(object sender, EventArgs e)
        {
            // When nothing has subscribed, the tap is ignored.
            TapOutRequested?.Invoke();
        }
    }
}
