// Stand-in helper of the maker's dialogs (frmProgress, GsPopup): a dialog is shown as a modal page that lies over the
// page below it, as a dialog on Android does, so the page below neither disappears nor appears again.
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace IXRITRA.XF.Controls
{
    internal static class Dialogseite
    {
        /// <summary>Marks the page as an overlay and gives the navigation to push it on (past the Shell's own).</summary>
        internal static INavigation Vorbereiten(Xamarin.Forms.Page seite)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetModalPresentationStyle(seite.On<iOS>(), UIModalPresentationStyle.OverFullScreen);
            INavigation navigation = Xamarin.Forms.Application.Current?.MainPage?.Navigation;
            if (navigation is Xamarin.Forms.Internals.NavigationProxy proxy && proxy.Inner != null)
                navigation = proxy.Inner;
            return navigation;
        }
    }
}
