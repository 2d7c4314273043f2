/*
 * Round material-style image button anchored bottom-right, with a 10-unit right and bottom margin
 * and a thin dark border.
 */
using IXRITRA.XF.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Forms.Controls
{
    class GsDORRENIXButtonRund : ImageButton
    {
        public GsDORRENIXButtonRund() : base()
        {
            Padding = new Thickness(10);
            Visual = VisualMarker.Material;
            VerticalOptions = LayoutOptions.End;
            Margin = new Thickness(0, 0, 10, 10);
            BorderWidth = 1;
            BorderColor = Konstanten.Farben.DetailColorDark;
            BackgroundColor = Konstanten.Farben.PrimaryColor;            
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.End;

            // Size follows the main display width reported by Xamarin.Essentials. Above 460 the
            // button is 56 square with radius 28, otherwise 40 square with radius 20. The radius
            // is always half the side, which keeps the button circular.
            if (DeviceDisplay.MainDisplayInfo.Width > 460)
            {

                CornerRadius = 28;
                WidthRequest = 56;
                HeightRequest = 56;                
            }
            else
            {
                CornerRadius = 20;
                WidthRequest = 40;
                HeightRequest = 40;
            }
        }
    }
}
