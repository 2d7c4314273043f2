// Stand-in for the maker's IXRITRA.XF.Controls.eFont and GsControls (IXRITRA.XF library): the font names and
// named sizes its controls use. Plain values, no font files.
using System;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    /// <summary>Die Schriften der Gs-Steuerelemente.</summary>
    public enum eFont
    {
        Default,
        Normal,
        Regular,
        Medium,
        Bold,
        LabelBold,
        Klein,
        SmallFein,
        BoxlabelText,
        TitelSchrift,
        OpenSansBold,
        RobotoRegular,
        RobotoMedium,
        Roboto_Regular,
        Roboto_Medium,
        Terminal12,
    }

    /// <summary>Gemeinsame Hilfen der Gs-Steuerelemente: Schriftfamilie und benannte Schriftgrößen.</summary>
    public static class GsControls
    {
        /// <summary>Hintergrund von Inhaltsflächen (hell, im dunklen Design dunkel).</summary>
        public static Color ContentBackground01 => IXRITRA.XF.Funktionen.Betriebssystem.IstDarkMode() ? Color.FromHex("#303030") : Color.FromHex("#FAFAFA");

        /// <summary>Die Schrift, die die Steuerelemente ohne Angabe verwenden.</summary>
        public static string StandardSchrift => GetFontFamily(eFont.Regular);

        /// <summary>Der Name der Schriftfamilie zu einer Schrift (null = die des Systems).</summary>
        public static string GetFontFamily(eFont font)
        {
            switch (font)
            {
                case eFont.OpenSansBold:
                case eFont.Bold:
                case eFont.LabelBold:
                    return "OpenSans-Bold";
                case eFont.Roboto_Medium:
                case eFont.RobotoMedium:
                case eFont.Medium:
                    return "Roboto-Medium";
                case eFont.Terminal12:
                    return "monospace";
                case eFont.SmallFein:
                case eFont.Klein:
                    return "Roboto-Light";
                case eFont.Default:
                    return null;
                default:
                    return "Roboto-Regular";
            }
        }

        /// <summary>Schriftattribute, die zu einer Schrift gehören.</summary>
        public static FontAttributes GetFontAttributes(eFont font)
        {
            switch (font)
            {
                case eFont.Bold:
                case eFont.LabelBold:
                case eFont.OpenSansBold:
                case eFont.BoxlabelText:
                case eFont.TitelSchrift:
                    return FontAttributes.Bold;
                default:
                    return FontAttributes.None;
            }
        }

        /// <summary>
        /// Setzt Schrift, Schriftattribute und benannte Größe eines Gs-Steuerelements (Label, Button, Entry, Picker und
        /// TimePicker teilen sich diese Eigenschaften).
        /// </summary>
        internal static void SchriftSetzen(View element, eFont font, NamedSize size)
        {
            element.SetValue(Label.FontFamilyProperty, GetFontFamily(font));
            element.SetValue(Label.FontAttributesProperty, GetFontAttributes(font));
            element.SetValue(Label.FontSizeProperty, GetNamedSize(size, element.GetType()));
        }

        /// <summary>Die Größe in Punkten zu einer benannten Größe, wie Android sie für ein Element dieser Art setzt.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            bool istEingabe = targetElementType != null && (typeof(InputView).IsAssignableFrom(targetElementType) || typeof(Picker).IsAssignableFrom(targetElementType)
                || typeof(TimePicker).IsAssignableFrom(targetElementType) || typeof(DatePicker).IsAssignableFrom(targetElementType));
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 96;
                default: return istEingabe ? 18 : 14;
            }
        }
    }
}
