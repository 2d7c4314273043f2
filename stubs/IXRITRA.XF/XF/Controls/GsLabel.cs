// Stand-in for the maker's IXRITRA.XF.Controls.GsLabel (IXRITRA.XF library): a Xamarin.Forms Label with the
// maker's font and named size set at construction.
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsLabel : Label
    {
        public GsLabel() : this(eFont.Regular, NamedSize.Default) { }

        public GsLabel(NamedSize size) : this(eFont.Regular, size) { }

        public GsLabel(eFont font, NamedSize size)
        {
            SetFont(font, size);
        }

        /// <summary>Setzt Schrift und benannte Größe.</summary>
        public void SetFont(eFont font, NamedSize size)
        {
            GsControls.SchriftSetzen(this, font, size);
        }

        /// <summary>Eine Überschrift, wie Dialoge sie oben zeigen.</summary>
        public static GsLabel ÜberschriftErstellen(string text)
        {
            return new GsLabel(eFont.TitelSchrift, NamedSize.Title)
            {
                Text = text,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(10, 10, 10, 5),
            };
        }
    }
}
