/*
 * Holds pan, pinch and anchor state for a gesture-aware view model, and raises change notification
 * for each value through SetProperty. Panning adds each step's delta to the translation. Pinching
 * multiplies the scale by the step's factor, clamps it to 0.3–5.0, and moves the anchor to the
 * pinch centre as a fraction of the view size. Rotation gestures only reach the base handler and
 * never change Rotation.
 */
using System;
using MR.Gestures;
using Xamarin.Forms;

namespace IxbeLio.ViewModels
{
	public class TransformViewModel : CustomEventArgsViewModel
	{
        /// <summary>
        /// Anchors are fractions of the view size, so 0.5 means the centre. A scale of 1 means no
        /// zoom.
        /// </summary>
        protected double anchorX = 0.5;
        protected double anchorY = 0.5;
        protected double rotation;
        protected double scale = 1.0;
        protected double translationX;
        protected double translationY;

        public TransformViewModel()
		{
		}

        public double AnchorX
        {
            get
            {
                return this.anchorX;
            }

            set
            {
                this.SetProperty(ref this.anchorX, value);
            }
        }

        public double AnchorY
        {
            get
            {
                return this.anchorY;
            }

            set
            {
                this.SetProperty(ref this.anchorY, value);
            }
        }

        public double Rotation
        {
            get
            {
                return this.rotation;
            }

            set
            {
                this.SetProperty(ref this.rotation, value);
            }
        }

        public double Scale
        {
            get
            {
                return this.scale;
            }

            set
            {
                this.SetProperty(ref this.scale, value);
            }
        }

        public double TranslationX
        {
            get
            {
                return this.translationX;
            }

            set
            {
                this.SetProperty(ref this.translationX, value);
            }
        }

        public double TranslationY
        {
            get
            {
                return this.translationY;
            }

            set
            {
                this.SetProperty(ref this.translationY, value);
            }
        }

        public double ViewX { get; set; }

		public double ViewY { get; set; }

        /// <summary>
        /// SetAnchor divides by the view size, so these need the rendered size before a pinch.
        /// </summary>
        public double ViewWidth { get; set; }

        public double ViewHeight { get; set; }

        protected override void OnPanning(PanEventArgs e)
		{
			base.OnPanning(e);

			// Both axes move only when the total X distance is non-zero, so a pan whose X total is
			// exactly 0 changes nothing.
			if (e.TotalDistance.X != 0.0)
			{
                this.TranslationX = this.TranslationX + e.DeltaDistance.X;
                this.TranslationY = this.TranslationY + e.DeltaDistance.Y;
			}
		}

		protected override void OnPinching(PinchEventArgs e)
		{
			base.OnPinching(e);

			// For example, scale 2 with DeltaScale 1.5 gives 3. Scale 4 with 1.5 gives 6, which is
			// clamped to 5.
			var delta = this.Scale * e.DeltaScale;

            this.Scale = Math.Min(5.0, Math.Max(0.3, delta));

			if (this.IsAnchorEnabled)
			{
				this.SetAnchor(e.Center, e);
			}
		}

		public Boolean IsAnchorEnabled
		{
			get
			{
				return true;
			}
		}

		protected void SetAnchor(Point center, PinchEventArgs e)
		{
            // For example, centre (150, 200) in a 300×400 view gives anchor 0.5, 0.5.
            this.AnchorX = center.X / this.ViewWidth;
            this.AnchorY = center.Y / this.ViewHeight;
		}

		protected override void OnRotating(RotateEventArgs e)
		{
			base.OnRotating(e);
		}
        
		public delegate void TappedEventHandler();

		public event TappedEventHandler WasTapped;

		protected override void OnTapped(TapEventArgs e)
		{
			// Subscribers run before the base tap handling.
			if (WasTapped != null)
			{
				WasTapped();
			}

			base.OnTapped(e);
		}
    }
}
