// Stand-in for the maker's IXRITRA.XF.Controls.GsButton, GsFloatingActionButton(Extended), GsFrame and
// GsTextEditor (IXRITRA.XF library): Xamarin.Forms Button, Frame and Editor with the maker's defaults.
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsButton : Button
    {
        public GsButton() : this(eFont.Regular, NamedSize.Default) { }

        public GsButton(eFont font, NamedSize size)
        {
            GsControls.SchriftSetzen(this, font, size);
        }
    }

    /// <summary>Runde Aktionsschaltfläche mit Symbol.</summary>
    public class GsFloatingActionButton : Button
    {
        public GsFloatingActionButton(ImageSource icon, Color backgroundColor, Color pressedColor)
        {
            ImageSource = icon;
            BackgroundColor = backgroundColor;
            WidthRequest = 56;
            HeightRequest = 56;
            CornerRadius = 28;
        }
    }

    /// <summary>Aktionsschaltfläche mit Symbol und Text.</summary>
    public class GsFloatingActionButtonExtended : Button
    {
        public GsFloatingActionButtonExtended(ImageSource icon, string text, Color textColor, Color backgroundColor, Color pressedColor)
        {
            ImageSource = icon;
            Text = text;
            TextColor = textColor;
            BackgroundColor = backgroundColor;
            HeightRequest = 48;
            CornerRadius = 24;
            FontFamily = GsControls.GetFontFamily(eFont.OpenSansBold);
            FontAttributes = FontAttributes.Bold;
        }
    }

    public class GsFrame : Frame
    {
        public GsFrame()
        {
            HasShadow = false;
            Padding = new Thickness(0);
        }
    }

    public class GsTextEditor : Editor
    {
        public GsTextEditor()
        {
            FontFamily = GsControls.StandardSchrift;
            AutoSize = EditorAutoSizeOption.TextChanges;
        }
    }
}
