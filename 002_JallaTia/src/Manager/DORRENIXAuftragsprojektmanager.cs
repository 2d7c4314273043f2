using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Klassen;
using JallaTia.Klassen.Stechuhr;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;
using IXRITRA.XF;
using IXRITRA.Logging;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using Plugin.SimpleAudioPlayer;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace JallaTia.Manager
{
    public partial class DORRENIXAuftragsprojektmanager : gsBindableBase
    {
        private ILogger log { get; } = Serilog.Log.ForContext<DORRENIXAuftragsprojektmanager>();
        private const ushort NachladeVerzögerung = 2000;
        private List<int> _AktuelleFilter;
        private AuftragsVorschauManager VorschauManager;

        private DORRENIX_Auftrag _Auftrag;
        public DORRENIX_Auftrag Auftrag
        {
            get => _Auftrag;
            set
            {
                if (SetProperty(ref _Auftrag, value))
                {
                    if (_Auftrag != null && AktuellerFilter != null)
                    {
                        log.Debug("Vorschaumanager neu instanzieren, aufgrund von neuem Auftrag.");
                        VorschauManager = new AuftragsVorschauManager(AktuellerFilter, _Auftrag);
                    }

                    if (AktuellerFilter == null)
                        LadeDefaultFilter();
                }
            }
        }

        private List<int> AktuellerFilter
        {
            get => _AktuelleFilter;
            set
            {
                _AktuelleFilter = value;
                if (Auftrag != null && _AktuelleFilter != null)
                {
                    log.Debug("Vorschaumanager neu instanzieren, aufgrund von neuem Filter.");
                    VorschauManager = new AuftragsVorschauManager(AktuellerFilter, _Auftrag);
                }
            }
        }

        private CancellationTokenSource CancellationSource = null;

        public static DORRENIXAuftragsprojektmanager Instanz = new DORRENIXAuftragsprojektmanager();

        public DORRENIXAuftragsprojektmanager()
        {
        }


        public async Task WeiterAsync()
        {
            await WeiterZurückAsync(AuftragsVorschauManager.eRichtung.Weiter);
        }

        public async Task ZurückAsync()
        {
            await WeiterZurückAsync(AuftragsVorschauManager.eRichtung.Zurück);
        }

        /// <summary>
        /// Steps the preview manager one order forward or back and shows the result. If the order
        /// is not yet in the database, waits behind a cancellable progress dialog. Reaching the end
        /// of the filter is reported as a toast, not thrown.
        /// </summary>
        private async Task WeiterZurückAsync(AuftragsVorschauManager.eRichtung direction)
        {
            try
            {
                // Without a filter (none defined or not loaded yet) there is nothing to step through.
                if (VorschauManager == null)
                    return;
                var auftrag = VorschauManager.AuftragWechseln(direction);
                var awaiterTask = new TaskCompletionSource<bool>();     //nur zum Warten für die Menge der Ich-Augen

                // Starts the delayed full reload before the order is set. The reload first awaits
                // awaiterTask, so it only runs once this method has assigned _Auftrag.
                await NachladenStarten(awaiterTask.Task);

                //von hier aus wird nicht mehr der this.Auftrag verwendet, sondern die lokale Referenz auftrag
                //es kann nämlich enstehen, dass die DORRENIX_Auftrag.Los noch die alte Referenz haben und dachaus 
                //die DORRENIX_Auftrag.LosPositionen auch noch die alte Referenz haben, wenn das this. Auftrag 
                //früher ersetzt wird.

                //wenn der aufzurufende Eintrag in der Datenbank ist, dann ist Auftrag nicht null und wir können 
                //die gleich zugreifen. Nachgelageerte Arbeitsschritte werden in der AuftragVorschauManagerinstanz 
                //selbst geschehen.
                //Wenn der Eintrag noch nicht in der Datenbank ist, dann wird der auftrag noch gerade geladen. Hier 
                //ist egal, ob das über Vorschau oder komplett kommt. Vorschau dauert nur wenige ms länger. Deshalb
                //interessiert uns, ob der Auftrag Informationen in der Datenbank hat, oder nur die Graphikdaten

                if (auftrag.Auftrag == null)
                {
                    // This step's own source: a newer step replaces CancellationSource.
                    var TokenSource = CancellationSource;
                    using (var Progress = new frmProgress(TokenSource))
                    {
                        log.Debug("Vorschau noch nicht geladen, kurz warten.");
                        Progress.Titel = "Warte auf Vorschau.";

                        // Waits until the preview is loaded or the wait is cancelled.
                        await Task.WhenAny(auftrag.AuftragTask, Task.Delay(Timeout.Infinite, TokenSource.Token));
                        if (!TokenSource.Token.IsCancellationRequested)
                        {
                            // The backing field is set through SetProperty rather than the Auftrag
                            // setter, so the preview manager is not rebuilt for an order it just
                            // produced itself.
                            SetProperty(ref _Auftrag, auftrag.Auftrag, nameof(Auftrag));
                        }
                        else
                        {
                            log.Debug("Vorschau laden abgebrochen.");
                            // The wait was cancelled (progress dialog or a newer step), so the
                            // preview manager's move is reverted and the order stays as it was.
                            await VorschauManager.LetzteÄnderungRückgängigMachen();
                        }
                    }
                }
                else
                {
                    SetProperty(ref _Auftrag, auftrag.Auftrag, nameof(Auftrag));
                }

                // Releases the background reload. Exceptions other than EndOfFilterException
                // propagate and leave the reload waiting forever.
                awaiterTask.SetResult(true);
            }
            catch (AuftragsVorschauManager.EndOfFilterException ex)
            {
                log.Error(ex);
                Anwendung.Toast(ex.Message);
            }
        }

        /// <summary>
        /// Cancels any earlier reload so only the latest step may replace the order, then starts
        /// the new one without awaiting it.
        /// </summary>
        private Task NachladenStarten(Task AwaiterTask)
        {
            if (CancellationSource != null)
                CancellationSource.Cancel();

            CancellationSource = new CancellationTokenSource();
            AuftragNachDelayNachladen(AwaiterTask, CancellationSource);     //hier soll im BG weitergearbeitet werde
            return Task.CompletedTask;
        }

        /// <summary>
        /// Loads the full order if the shown one is still only a preview after the delay. Every
        /// await is followed by a cancellation check, because a newer step may have replaced the
        /// order meanwhile.
        /// </summary>
        private async Task AuftragNachDelayNachladen(Task AwaiterTask, CancellationTokenSource TokenSource)
        {
            await AwaiterTask;

            if (TokenSource.Token.IsCancellationRequested)
                return;

            if (Auftrag.IstVorschau)
            {
                // Waits 2005 ms, the delay constant plus 5.
                await Task.Delay(NachladeVerzögerung + 5);
                if (TokenSource.Token.IsCancellationRequested)
                    return;

                // The order may have been fully loaded while waiting, in which case there is
                // nothing left to do.
                if (!Auftrag.IstVorschau)
                    return;

                using (var Progress = new frmProgress(TokenSource))
                {
                    log.Information("Kompletten Auftrag nachladen.");
                    Progress.Titel = "Kompletten Auftrag nachladen.";
                    var completeAuftrag = await Konstanten.GeorgRS.Auftragsverwaltung.GetGeorgAuftragAsync(Auftrag.AufId, TokenSource);

                    if (TokenSource.Token.IsCancellationRequested)
                        return;

                    // The preview manager learns of the full order first, then the field is set,
                    // so both hold the same reference.
                    await VorschauManager.UpdateAktuellerAuftragOhneUpdate(completeAuftrag);
                    SetProperty(ref _Auftrag, completeAuftrag, nameof(Auftrag));
                    log.Information("Kompletter Auftrag nachgeladen.");
                }
            }
        }


        /// <summary>
        /// Async void: callers cannot await it, so a failure is logged here. The first filter in
        /// the list is treated as the default; without filters or on a failed request the current
        /// filter stays unset.
        /// </summary>
        public async void LadeDefaultFilter()
        {
            log.Debug("LadeDefaultFilter");
            try
            {
                var FilterListe = await Konstanten.GeorgRS.Auftragsverwaltung.Filter.GetFilterAsync();
                var FilterErgebnis = await Konstanten.GeorgRS.Auftragsverwaltung.Filter.FilterAusführenNurAufIDsAsync(FilterListe.First());
                // Assigning through the property rebuilds the preview manager once an order is also
                // present.
                AktuellerFilter = FilterErgebnis;
            }
            catch (Exception ex)
            {
                log.Error(ex, "LadeDefaultFilter");
            }
        }

    }

}
