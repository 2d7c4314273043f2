// Stand-in for the maker's IXRITRA.XF.Controls.GsStandardContentPage (IXRITRA.XF library): a Xamarin.Forms
// ContentPage that can also be shown as a dialog page: ShowDialogAsync pushes it and waits until it is
// gone; setting DialogResult closes it (back closes it without a result).
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace IXRITRA.XF.Controls
{
    public class GsStandardContentPage : ContentPage
    {
        private TaskCompletionSource<bool> _dialog;
        private bool? _dialogResult;
        private INavigation _navigation;

        /// <summary>Das Ergebnis des Dialogs; das Setzen schließt die Seite.</summary>
        public bool? DialogResult
        {
            get => _dialogResult;
            set
            {
                _dialogResult = value;
                if (_dialog != null)
                    Device.BeginInvokeOnMainThread(async () => await SchließenAsync());
            }
        }

        /// <summary>Zeigt die Seite und liefert, ob sie mit DialogResult = true geschlossen wurde.</summary>
        public async Task<bool> ShowDialogAsync()
        {
            _dialogResult = null;
            _dialog = new TaskCompletionSource<bool>();
            Disappearing += Dialog_Disappearing;
            if (Shell.Current != null)
            {
                _navigation = Shell.Current.Navigation;
                await _navigation.PushAsync(this);
            }
            else
            {
                _navigation = Application.Current.MainPage.Navigation;
                await _navigation.PushModalAsync(this);
            }
            return await _dialog.Task;
        }

        private void Dialog_Disappearing(object sender, EventArgs e)
        {
            Disappearing -= Dialog_Disappearing;
            TaskCompletionSource<bool> dialog = _dialog;
            _dialog = null;
            dialog?.TrySetResult(_dialogResult == true);
        }

        private async Task SchließenAsync()
        {
            INavigation navigation = _navigation;
            if (navigation == null)
                return;
            if (navigation.ModalStack.LastOrDefault() == this)
                await navigation.PopModalAsync();
            else if (navigation.NavigationStack.LastOrDefault() == this)
                await navigation.PopAsync();
        }
    }
}
