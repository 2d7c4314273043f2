/*
 * Wraps one child view so it can be zoomed by pinch or double tap and moved by pan while zoomed,
 * with its translation kept inside clamped bounds. Each gesture sets the content anchor to its
 * top-left corner and records its starting scale in startScale. Rescale then derives the new
 * scale, the zoom origin and a clamped translation from that scale and the stored offsets. Each
 * gesture that moves the content writes the final translation back into xOffset and yOffset, so
 * the next gesture continues from it. A measure pass resets scale and translation, and an optional
 * initial zoom runs once after the view first gets a width.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JallaTia.Forms
{
    public class gsZoomAndPanView : ContentView
    {
        const double MIN_SCALE = 1;
        const double DOUBBLE_TAP_SCALE = 4;

        /// <summary>
        /// Rescale adds each scale step to currentScale. startScale is the scale when the current
        /// gesture began, and each step is multiplied by it.
        /// </summary>
        double        currentScale = MIN_SCALE;
        double        startScale = MIN_SCALE;
        double        xOffset = 0;
        double        yOffset = 0;
        bool          initZoom;
        bool          PanDisabled;
        /// <summary>
        /// These hold the zoom origin from the last Rescale as a fraction of the content at
        /// startScale. The zoom-out paths pass them back in as the anchor.
        /// </summary>
        double        originX;
        double        originY;

        
        public gsZoomAndPanView(bool InitialZoom = false)
        {
            initZoom = InitialZoom;
            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);

            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += PanGesture_PanUpdated;
            GestureRecognizers.Add(panGesture);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.NumberOfTapsRequired = 2;
            tapGestureRecognizer.Tapped += DoubleTapGesture_Tapped;
            GestureRecognizers.Add(tapGestureRecognizer);

            PropertyChanged += PinchToZoomContainer_PropertyChanged;
        }


        /// <summary>
        /// This only acts when zoomed. As a double tap does, it starts from the current scale, so
        /// passing −3 adds (−3 − 1) × that scale and the result is clamped to 1; the offsets are
        /// stored so the next pan or pinch starts from the reset translation.
        /// </summary>
        public void resetZoom()
        {
            if (Content.Scale > MIN_SCALE)
            {
                startScale = Content.Scale;
                Rescale(-3, originX, originY);
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }


        async private void PinchToZoomContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // initZoom is cleared before the await, so further Width changes during the 300 ms
            // wait don't start a second zoom.
            if (e.PropertyName.Equals("Width") && Width > 0 && initZoom)
            {
                initZoom = false;
                await Task.Delay(300);
                startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
                Rescale(DOUBBLE_TAP_SCALE, 0.5, 0.5);
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }

        /// <summary>
        /// Measuring happens with the content unscaled and untranslated, so the layout size does
        /// not include zoom; the kept scale and offsets are reset with it.
        /// </summary>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            Content.Scale = currentScale = MIN_SCALE;
            Content.TranslationX = Content.TranslationY = xOffset = yOffset = 0;
            Content.AnchorX = Content.AnchorY = 0;
            return base.OnMeasure(widthConstraint, heightConstraint);
        }

        void DoubleTapGesture_Tapped(object sender, EventArgs e)
        {
            startScale = Content.Scale;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
            
            // Zoomed in: with startScale 4, Rescale(-3) adds (-3 - 1) × 4 = -16, giving -12, which
            // clamps to 1. Not zoomed: from 1, Rescale(4) adds 3 × 1 and reaches 4 around the
            // center.
            if (Content.Scale > MIN_SCALE)
            {
                Rescale(-3, originX, originY);
            }
            else
            {
                Rescale(DOUBBLE_TAP_SCALE, 0.5, 0.5); 
            }
            xOffset = Content.TranslationX;
            yOffset = Content.TranslationY;
        }

        void PanGesture_PanUpdated(object sender, PanUpdatedEventArgs e)
        {
            // Pan acts only while zoomed and outside the short pause that follows a pinch.
            if (Content.Scale > MIN_SCALE && !PanDisabled)
            {
                switch (e.StatusType)
                {
                    case GestureStatus.Started:
                        startScale = Content.Scale;
                        Content.AnchorX = 0;
                        Content.AnchorY = 0;
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                    case GestureStatus.Running:
                        // With content as wide as the view at scale 2, maxX equals the view width,
                        // so TranslationX stays between minus that width and 0. If the scaled
                        // content is narrower than the view, maxX is negative, and Clamp returns
                        // its minimum, which is then positive.
                        double maxX = Content.Width * Content.Scale - this.Width;
                        double maxY = Content.Height * Content.Scale - this.Height;
                        Content.TranslationX = Clamp(xOffset + e.TotalX, -maxX, 0);
                        Content.TranslationY = Clamp(yOffset + e.TotalY, -maxY, 0);
                        break;
                    case GestureStatus.Completed:
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        break;
                }
            }
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                Content.AnchorX = 0;
                Content.AnchorY = 0;
            }
            if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the previous update, so each call adds its own step
                // to currentScale.
                Rescale(e.Scale, e.ScaleOrigin.X, e.ScaleOrigin.Y);
            }
            if (e.Status == GestureStatus.Completed)
            {
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
                // Through PanDisabled, pan updates in the next 100 ms are ignored.
                DelayPan(100);
            }
        }

        /// <summary>
        /// The caller does not await this method, so it returns at the await, and PanDisabled
        /// clears by itself after the delay.
        /// </summary>
        async private void DelayPan(int ms)
        {
            PanDisabled = true;
            await Task.Delay(ms);
            PanDisabled = false;
        }

        private void Rescale (double newScale, double anchorX, double anchorY)
        {
            currentScale += (newScale - 1) * startScale;
            currentScale = Math.Max(MIN_SCALE, currentScale);

            // renderedX is the content's left edge as a fraction of the view width, and originX is
            // the anchor's position on the content at startScale. With content as wide as the
            // view, no offset and startScale 1, an anchor of 0.5 gives an originX of 0.5.
            double renderedX = (Content.X + xOffset) / Width;
            originX = (anchorX - renderedX) * (Width / (Content.Width * startScale));

            double renderedY = (Content.Y + yOffset) / Height;
            originY = (anchorY - renderedY) * (Height / (Content.Height * startScale));

            // The content moves left by the growth at the origin, so that point stays in place.
            // Continuing the example, going from scale 1 to 4 gives targetX = 0 - 0.5 × W × 3 =
            // -1.5 W, which lies inside the clamp range of -3 W to 0.
            double targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
            double targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);
            Content.TranslationX = Clamp(targetX, -Content.Width * (currentScale - 1), 0);
            Content.TranslationY = Clamp(targetY, -Content.Height * (currentScale - 1), 0);
            Content.Scale = currentScale;
        }

        T Clamp<T>(T value, T minimum, T maximum) where T : IComparable
        {
            // The minimum is checked first, so when the minimum exceeds the maximum, the result is
            // the minimum.
            if (value.CompareTo(minimum) < 0)
            {
                return minimum;
            }
            else if (value.CompareTo(maximum) > 0)
            {
                return maximum;
            }
            else
            {
                return value;
            }
        }
    }
}
