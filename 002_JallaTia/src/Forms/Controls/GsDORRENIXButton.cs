/*
 * DevExpress SimpleButton preset with bold OpenSans at the platform Medium size, white text and
 * the default icon color. The parameterless form fills with the app primary color, and the other
 * form uses a background chosen by the caller.
 */
using DevExpress.XamarinForms.Editors;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class GsDORRENIXButton : SimpleButton
    {
        public GsDORRENIXButton()
        {
            FontFamily = GsControls.GetFontFamily(eFont.OpenSansBold);
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SimpleButton));            
            IconColor = Color.Default;
            BackgroundColor = Konstanten.Farben.PrimaryColor;
            TextColor = Color.White;
        }

        public GsDORRENIXButton(Color backgroundcolor)
        {
            FontFamily = GsControls.GetFontFamily(eFont.OpenSansBold);
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SimpleButton));
            IconColor = Color.Default;
            BackgroundColor = backgroundcolor;
            TextColor = Color.White;
        }
    }
}
