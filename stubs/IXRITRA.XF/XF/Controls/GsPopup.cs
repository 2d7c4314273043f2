// Stand-in for the maker's IXRITRA.XF.Controls.GsPopup (IXRITRA.XF library): a framed dialog box. It is not
// part of the page's visual tree, so it shows itself as a modal page and closes by popping it again.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsPopup : Frame
    {
        private TaskCompletionSource<bool> _geschlossen;
        private ContentPage _seite;
        private INavigation _navigation;

        public GsPopup(int Margin = 16, int CornerRadius = 16)
        {
            this.Margin = new Thickness(Margin);
            this.CornerRadius = CornerRadius;
            this.Padding = new Thickness(0);
            this.HasShadow = false;
            this.VerticalOptions = LayoutOptions.End;
        }

        /// <summary>Zeigt den Dialog über der Seite und wartet, bis er geschlossen ist.</summary>
        /// <param name="page">Die Seite, über der er erscheint.</param>
        /// <param name="modal">true: er schließt nur über seine eigenen Schaltflächen, nicht mit "Zurück".</param>
        public async Task ShowDialog(Page page, bool modal)
        {
            if (_geschlossen != null && !_geschlossen.Task.IsCompleted)
            {
                await _geschlossen.Task;
                return;
            }
            _geschlossen = new TaskCompletionSource<bool>();
            _seite = new PopupSeite(this, modal) { Title = page?.Title, Content = this };
            _navigation = Dialogseite.Vorbereiten(_seite);
            await _navigation.PushModalAsync(_seite, false);
            await _geschlossen.Task;
        }

        /// <summary>Schließt den Dialog.</summary>
        public void Close()
        {
            ContentPage seite = _seite;
            _seite = null;
            if (seite != null)
            {
                Action schließen = async () =>
                {
                    INavigation navigation = _navigation;
                    if (navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == seite)
                        await navigation.PopModalAsync(false);
                    seite.Content = null;
                    _geschlossen?.TrySetResult(true);
                };
                if (Device.IsInvokeRequired)
                    Device.BeginInvokeOnMainThread(schließen);
                else
                    schließen();
            }
            else
                _geschlossen?.TrySetResult(true);
        }

        private class PopupSeite : ContentPage
        {
            private readonly GsPopup _popup;
            private readonly bool _modal;

            public PopupSeite(GsPopup popup, bool modal)
            {
                _popup = popup;
                _modal = modal;
            }

            protected override bool OnBackButtonPressed()
            {
                if (!_modal)
                    _popup.Close();
                return true;
            }
        }
    }
}
