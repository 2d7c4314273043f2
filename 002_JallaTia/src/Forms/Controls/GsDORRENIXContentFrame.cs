/*
 * Frame that only swaps in the app's secondary content background color.
 */
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    public class GsDORRENIXContentFrame : Frame
    {
        public GsDORRENIXContentFrame()
        {
            this.BackgroundColor = Konstanten.Farben.ContentPageBackground02;
        }
    }
}
