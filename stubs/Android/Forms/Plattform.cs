// Stands in for the platform object of Xamarin.Forms' Android platform, without renderers: it holds the loaded
// Application, keeps the modal stack, marks shown pages platform-enabled, creates the Shell's current content,
// sends Appearing/Disappearing as pages come and go, and takes the alerts and action sheets of pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>An open alert or action sheet; answered by a button's text or number.</summary>
    public sealed class OffenerDialog
    {
        readonly Action<string> _Ergebnis;

        internal OffenerDialog(string titel, string nachricht, IList<string> knöpfe, Action<string> ergebnis)
        {
            Titel = titel;
            Nachricht = nachricht;
            Knöpfe = knöpfe;
            _Ergebnis = ergebnis;
        }

        public string Titel { get; }
        public string Nachricht { get; }
        public IList<string> Knöpfe { get; }

        /// <summary>Answers the dialog; false when the answer names no button.</summary>
        internal bool Beantworten(string antwort)
        {
            antwort = antwort.Trim();
            string knopf = null;
            if (int.TryParse(antwort, out int nr) && nr >= 1 && nr <= Knöpfe.Count && !Knöpfe.Contains(antwort))
                knopf = Knöpfe[nr - 1];
            else
                knopf = Knöpfe.FirstOrDefault(k => k == antwort) ?? Knöpfe.FirstOrDefault(k => string.Equals(k, antwort, StringComparison.OrdinalIgnoreCase));
            if (knopf == null)
                return false;
            _Ergebnis(knopf);
            return true;
        }
    }

    /// <summary>The headless platform of one loaded Application.</summary>
    public sealed class Plattform : INavigation
    {
        readonly List<Page> _Modal = new List<Page>();
        readonly List<OffenerDialog> _Dialoge = new List<OffenerDialog>();
        List<Page> _Gezeigt = new List<Page>();

        Plattform(Application app)
        {
            App = app;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (seite, a) =>
            {
                var knöpfe = new List<string>();
                if (a.Accept != null) knöpfe.Add(a.Accept);
                if (a.Cancel != null) knöpfe.Add(a.Cancel);
                Oeffnen(new OffenerDialog(a.Title, a.Message, knöpfe, k => a.SetResult(k == a.Accept && a.Accept != null)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (seite, a) =>
            {
                var knöpfe = new List<string>();
                if (a.Destruction != null) knöpfe.Add(a.Destruction);
                if (a.Buttons != null) knöpfe.AddRange(a.Buttons.Where(b => b != null));
                if (a.Cancel != null) knöpfe.Add(a.Cancel);
                Oeffnen(new OffenerDialog(a.Title, null, knöpfe, k => a.SetResult(k)));
            });
            MessagingCenter.Subscribe<Page, bool>(this, Page.BusySetSignalName, (seite, an) => IstBeschäftigt = an);
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    Aktualisieren();
            };
        }

        /// <summary>The platform of the loaded application, or null before LoadApplication.</summary>
        public static Plattform Aktuelle { get; private set; }

        public Application App { get; }

        public bool IstBeschäftigt { get; private set; }

        /// <summary>Raised on the main loop when a dialog opens.</summary>
        public event Action<OffenerDialog> DialogGeöffnet;

        public OffenerDialog OffenerDialog { get { lock (_Dialoge) return _Dialoge.FirstOrDefault(); } }

        internal static void Laden(Application app)
        {
            Application.SetCurrentApplication(app);
            var plattform = new Plattform(app);
            Aktuelle = plattform;
            app.NavigationProxy.Inner = plattform;
            plattform.Aktualisieren();
        }

        void Oeffnen(OffenerDialog dialog)
        {
            lock (_Dialoge)
            {
                _Dialoge.Add(dialog);
            }
            DialogGeöffnet?.Invoke(dialog);
        }

        /// <summary>Answers the first open dialog; false when the answer names none of its buttons.</summary>
        public bool DialogBeantworten(string antwort)
        {
            OffenerDialog d = OffenerDialog;
            if (d == null || !d.Beantworten(antwort))
                return false;
            lock (_Dialoge)
            {
                _Dialoge.Remove(d);
            }
            return true;
        }

        /// <summary>The page the user sees: the top modal page or the main page, down to its shown child.</summary>
        public Page AktuelleSeite
        {
            get
            {
                var kette = Kette();
                return kette.Count > 0 ? kette[kette.Count - 1] : null;
            }
        }

        static Page Kind(Page seite)
        {
            switch (seite)
            {
                case Shell shell:
                    var inhalt = shell.CurrentItem?.CurrentItem?.CurrentItem;
                    if (inhalt != null)
                        ((IShellContentController)inhalt).GetOrCreateContent();
                    // Shell.CurrentPage names the top modal page while one is open; the Shell's own page is the
                    // section's pushed page or its content (the modal pages are a chain of their own).
                    var stapel = shell.CurrentItem?.CurrentItem?.Stack;
                    if (stapel != null && stapel.Count > 1)
                        return stapel[stapel.Count - 1];
                    return inhalt != null ? ((IShellContentController)inhalt).Page : shell.CurrentPage;
                case NavigationPage nav:
                    return nav.CurrentPage;
            }
            return null;
        }

        /// <summary>
        /// A modal page that stands in for a dialog (progress, popup, action sheet) marks itself as presented over
        /// the page below (iOS-specific ModalPresentationStyle OverFullScreen, the Forms way of saying the page below
        /// stays visible): as with a dialog on Android, the page below neither disappears nor appears again.
        /// </summary>
        public static bool IstÜberlagerung(Page seite)
            => (PlatformConfiguration.iOSSpecific.UIModalPresentationStyle)seite.GetValue(PlatformConfiguration.iOSSpecific.Page.ModalPresentationStyleProperty)
                == PlatformConfiguration.iOSSpecific.UIModalPresentationStyle.OverFullScreen;

        /// <summary>The pages the user sees: the top chain, and below overlay dialogs the chain beneath.</summary>
        List<Page> Sichtbar()
        {
            var sichtbar = Kette(_Modal.Count);
            for (int i = _Modal.Count - 1; i >= 0 && IstÜberlagerung(_Modal[i]); i--)
                sichtbar.InsertRange(0, Kette(i));
            return sichtbar;
        }

        List<Page> Kette() => Kette(_Modal.Count);

        /// <summary>The chain below the first n modal pages: the n-th modal page (or the main page) and its shown children.</summary>
        List<Page> Kette(int n)
        {
            var kette = new List<Page>();
            Page seite = n > 0 ? _Modal[n - 1] : App.MainPage;
            while (seite != null && !kette.Contains(seite))
            {
                kette.Add(seite);
                seite = Kind(seite);
            }
            return kette;
        }

        int _Tiefe;

        /// <summary>Brings the shown pages up to date: new ones are enabled and appear, gone ones disappear.</summary>
        public void Aktualisieren()
        {
            if (App.MainPage == null)
                return;
            if (_Tiefe > 3)
            {
                // Appearing handlers that navigate again: go on from the loop, not deeper in the stack.
                Device.BeginInvokeOnMainThread(Aktualisieren);
                return;
            }
            _Tiefe++;
            try
            {
                var neu = Sichtbar();
                var alt = _Gezeigt;
                _Gezeigt = neu;
                foreach (var seite in alt)
                {
                    if (!neu.Contains(seite))
                        seite.SendDisappearing();
                }
                foreach (var seite in neu)
                {
                    for (Element e = seite; e != null; e = e.Parent)
                    {
                        if (e is VisualElement ve && !ve.IsPlatformEnabled)
                            ve.IsPlatformEnabled = true;
                    }
                }
                foreach (var seite in neu)
                    seite.SendAppearing();
            }
            finally
            {
                _Tiefe--;
            }
        }

        /// <summary>The Android back button: the top page may handle it, else a modal page closes.</summary>
        public async Task<bool> Zurück()
        {
            if (_Modal.Count > 0)
            {
                var oben = _Modal[_Modal.Count - 1];
                if (oben.SendBackButtonPressed())
                    return true;
                await oben.Navigation.PopModalAsync();
                return true;
            }
            return App.MainPage?.SendBackButtonPressed() ?? false;
        }

        // INavigation of the application: the modal stack lives here, as in the Android platform.
        public IReadOnlyList<Page> ModalStack => _Modal.ToList();

        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            _Modal.Add(modal);
            Aktualisieren();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_Modal.Count == 0)
                return Task.FromResult<Page>(null);
            var seite = _Modal[_Modal.Count - 1];
            _Modal.RemoveAt(_Modal.Count - 1);
            Aktualisieren();
            return Task.FromResult(seite);
        }

        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
    }

    /// <summary>The system resources Application asks for; no page uses a Device.Styles style.</summary>
    sealed class Systemressourcen : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
