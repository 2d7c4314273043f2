using Xamarin.Forms;
using Xamarin.Essentials;

namespace JallaTia.Forms.Controls
{
    /// <summary>
    /// Red-style header band with the same size and placement as the highlight band in
    /// GsDORRENIXPapierHintergrund, but with a fixed colour.
    /// </summary>
    public class GsDORRENIXRoterFrame : Frame
    {
        public GsDORRENIXRoterFrame() {
            HeightRequest = 100;
            CornerRadius = 0;
            BackgroundColor = Konstanten.Farben.DetailColor;
            VerticalOptions = LayoutOptions.Start;        
        }

    }
}
