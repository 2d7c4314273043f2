/*
 * Android renderer for Xamarin.Forms labels that makes each native label view non-focusable at
 * construction; its focus-change override only forwards to the base.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms.Platform.Android;

namespace JallaTia.Droid
{
    public class GsLabelRenderer : LabelRenderer
    {
        public GsLabelRenderer(Context context) : base(context)
        {
            base.Focusable = false;
        }

        protected override void OnFocusChanged(bool gainFocus, [GeneratedEnum] FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }
    }
}
