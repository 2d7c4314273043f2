/*
 * Image button with a 2-unit dark border on the app red color, showing the image passed in.
 */
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class  GsDORRENIXImageButton : ImageButton
    {
        public GsDORRENIXImageButton(ImageSource Source)
        {
            BorderColor = Konstanten.Farben.DetailColorDark;
            BorderWidth = 2;

            BackgroundColor = Konstanten.Farben.RoteFarbe;
            this.Source = Source;
        }
         
    }
}
