/*
 * Base popup for the action sheet: a DevExpress DXPopup with a scrim, stretched horizontally and
 * docked at the bottom, with uniform margin and corner radius (both 16 by default) and a themed
 * background. Show and Close only toggle IsOpen.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using static JallaTia.KonstantenUndFunktionen;
using static IXRITRA.XF.Controls.GsControls;
using DevExpress.XamarinForms.Popup;

namespace JallaTia.Forms.GsActionSheet
{
#pragma warning disable IDE1006 // Naming Styles
    public class GsPopUp : DXPopup
    {
        public GsPopUp(int Margin = 16, int CornerRadius = 16)
        {
            this.AllowScrim = true;
            // GsActionSheet's constructor changes this to Center.
            this.VerticalAlignment = DevExpress.XamarinForms.Popup.PopupVerticalAlignment.Bottom;
            this.HorizontalAlignment = DevExpress.XamarinForms.Popup.PopupHorizontalAlignment.Stretch;
            this.Margin = new Thickness(Margin);
            this.CornerRadius = new Xamarin.Forms.CornerRadius(CornerRadius);
            this.BackgroundColor = Konstanten.Farben.ContentPageBackground03;
        }

        public void Close() { IsOpen = false; }
        public void Show() { IsOpen = true; }
    }
#pragma warning restore IDE1006 // Naming Styles
}
