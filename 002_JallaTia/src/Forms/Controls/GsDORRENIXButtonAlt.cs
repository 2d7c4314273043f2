/*
 * Small bold button on the library GsButton base, filled with the app primary color and white
 * text.
 */
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class GsDORRENIXButtonAlt : GsButton
    {
        public GsDORRENIXButtonAlt()
            : base(IXRITRA.XF.Controls.eFont.OpenSansBold, NamedSize.Small)
        {
            BackgroundColor = Konstanten.Farben.PrimaryColor;
            TextColor = Color.White;
        }
    }
}
