// Stand-in for the maker's IXRITRA.XF.Controls.GsComboxBox (IXRITRA.XF library): a drop-down list, here a
// Xamarin.Forms Picker with the maker's font and named size.
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsComboxBox : Picker
    {
        public GsComboxBox() : this(eFont.Regular, NamedSize.Default) { }

        public GsComboxBox(NamedSize size) : this(eFont.Regular, size) { }

        public GsComboxBox(eFont font, NamedSize size)
        {
            SetFont(font, size);
        }

        public void SetFont(eFont font, NamedSize size)
        {
            GsControls.SchriftSetzen(this, font, size);
        }
    }
}
