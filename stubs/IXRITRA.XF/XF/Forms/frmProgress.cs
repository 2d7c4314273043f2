// Stand-in for the maker's IXRITRA.XF.Forms.Progress.frmProgress (IXRITRA.XF library): the "please wait"
// dialog. It is not part of any page, so it shows itself as a modal page (title, message, and an
// "Abbrechen" button when it was given a CancellationTokenSource) and closes by popping that page.
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXRITRA.XF.Controls;
using Xamarin.Forms;

namespace IXRITRA.XF.Forms.Progress
{
    public class frmProgress : IDisposable
    {
        private readonly CancellationTokenSource _abbruch;
        private readonly Func<Task> _aufgabe;
        private readonly object _sperre = new object();
        private ContentPage _seite;
        private INavigation _navigation;
        private Label _lblTitel;
        private Label _lblText;
        private string _titel;
        private string _text;
        private bool _offen;
        private bool _warSchonOffen;

        public frmProgress() { }

        /// <summary>Ein Dialog, dessen Schaltfläche "Abbrechen" diese Quelle abbricht.</summary>
        public frmProgress(CancellationTokenSource cancellationTokenSource)
        {
            _abbruch = cancellationTokenSource;
        }

        /// <summary>Ein Dialog, der während <paramref name="aufgabe"/> läuft (siehe <see cref="Go"/>).</summary>
        public frmProgress(string titel, string text, Func<Task> aufgabe)
        {
            _titel = titel;
            _text = text;
            _aufgabe = aufgabe;
        }

        /// <summary>Die Überschrift. Das erste Setzen zeigt den Dialog, falls er noch nie offen war.</summary>
        public string Titel
        {
            get => _titel;
            set
            {
                _titel = value;
                bool zeigen;
                lock (_sperre)
                    zeigen = !_warSchonOffen;
                if (zeigen)
                    Show();
                else
                    Aktualisieren();
            }
        }

        /// <summary>Zeigt den Dialog.</summary>
        public void Show()
        {
            lock (_sperre)
            {
                if (_offen)
                {
                    Aktualisieren();
                    return;
                }
                _offen = true;
                _warSchonOffen = true;
            }
            AufHauptthread(async () =>
            {
                lock (_sperre)
                    if (!_offen)
                        return;
                if (_seite == null)
                    _seite = SeiteErstellen();
                SeiteAktualisieren();
                INavigation navigation = Dialogseite.Vorbereiten(_seite);
                if (navigation != null && !navigation.ModalStack.Contains(_seite))
                {
                    _navigation = navigation;
                    await navigation.PushModalAsync(_seite, false);
                }
            });
        }

        /// <summary>Zeigt den Dialog mit diesem Text als Überschrift.</summary>
        public void Show(string titel)
        {
            _titel = titel;
            Show();
        }

        /// <summary>Schließt den Dialog; er kann mit <see cref="Show()"/> wieder geöffnet werden.</summary>
        public void Close()
        {
            lock (_sperre)
            {
                if (!_offen)
                    return;
                _offen = false;
            }
            AufHauptthread(SeiteSchließen);
        }

        private async void SeiteSchließen()
        {
            ContentPage seite = _seite;
            lock (_sperre)
                if (_offen || seite == null)
                    return;
            INavigation navigation = _navigation;
            if (navigation == null || !navigation.ModalStack.Contains(seite))
                return;
            if (navigation.ModalStack[navigation.ModalStack.Count - 1] == seite)
                await navigation.PopModalAsync(false);
            else
                // Über dem Dialog liegt noch eine andere Seite: schließen, sobald sie weg ist.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    SeiteSchließen();
                    return false;
                });
        }

        /// <summary>Zeigt den Dialog, führt die Aufgabe des Konstruktors aus und schließt ihn wieder.</summary>
        public async Task Go()
        {
            Show();
            try
            {
                if (_aufgabe != null)
                    await _aufgabe();
            }
            finally
            {
                Close();
            }
        }

        public void Dispose()
        {
            Close();
        }

        private ContentPage SeiteErstellen()
        {
            _lblTitel = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            _lblText = new Label { HorizontalTextAlignment = TextAlignment.Center };
            StackLayout inhalt = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(20),
                Children = { new ActivityIndicator { IsRunning = true }, _lblTitel, _lblText },
            };
            if (_abbruch != null)
            {
                Button btnAbbrechen = new Button { Text = "Abbrechen" };
                btnAbbrechen.Clicked += (s, e) => Abbrechen();
                inhalt.Children.Add(btnAbbrechen);
            }
            return new FortschrittSeite(this) { Content = inhalt };
        }

        private void Abbrechen()
        {
            try
            {
                _abbruch?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
            Close();
        }

        private void Aktualisieren()
        {
            AufHauptthread(SeiteAktualisieren);
        }

        private void SeiteAktualisieren()
        {
            if (_seite == null)
                return;
            _seite.Title = _titel ?? "Bitte warten";
            _lblTitel.Text = _titel;
            _lblText.Text = _text;
            _lblText.IsVisible = !string.IsNullOrEmpty(_text);
        }

        // Auf dem Hauptthread sofort, sonst dort eingereiht.
        private static void AufHauptthread(Action aktion)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(aktion);
            else
                aktion();
        }

        private class FortschrittSeite : ContentPage
        {
            private readonly frmProgress _dialog;

            public FortschrittSeite(frmProgress dialog)
            {
                _dialog = dialog;
            }

            // "Zurück" bricht ab, wenn der Dialog abbrechbar ist; sonst bleibt er offen.
            protected override bool OnBackButtonPressed()
            {
                if (_dialog._abbruch != null)
                    _dialog.Abbrechen();
                return true;
            }
        }
    }
}
