// Stand-in for the maker's IXRITRA.XF.Controls.GsTimePicker (IXRITRA.XF library): a Xamarin.Forms TimePicker
// (24-hour clock) with the maker's font and named size.
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsTimePicker : TimePicker
    {
        public GsTimePicker(NamedSize size) : this(eFont.Regular, size) { }

        public GsTimePicker(eFont font, NamedSize size)
        {
            Format = "HH:mm";
            SetFont(font, size);
        }

        public void SetFont(eFont font, NamedSize size)
        {
            GsControls.SchriftSetzen(this, font, size);
        }
    }
}
