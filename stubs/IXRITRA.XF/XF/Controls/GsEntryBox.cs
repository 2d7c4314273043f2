// Stand-in for the maker's IXRITRA.XF.Controls.GsEntryBox (IXRITRA.XF library): a Xamarin.Forms Entry with the
// maker's font and named size.
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsEntryBox : Entry
    {
        public GsEntryBox() : this(eFont.Regular, NamedSize.Default) { }

        public GsEntryBox(NamedSize size) : this(eFont.Regular, size) { }

        public GsEntryBox(eFont font, NamedSize size)
        {
            SetFont(font, size);
        }

        public void SetFont(eFont font, NamedSize size)
        {
            GsControls.SchriftSetzen(this, font, size);
        }
    }
}
