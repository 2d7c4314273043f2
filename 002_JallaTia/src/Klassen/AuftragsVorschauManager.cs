/*
 * Keeps a sliding window of preloaded job previews around the current job in a list of job IDs
 * (the filter), so a move forward or back can hand out a preview whose load started earlier. The
 * constructor wraps the given job and starts filling up to five previews on each side from the
 * filter. AuftragWechseln then shifts the window by one, starts loading the ID that enters it and
 * disposes the preview that drops out. Each AuftragsVorschau loads its job in the background and
 * exposes the running task, which callers await before reading Auftrag. Before each move the
 * window and index are copied, so LetzteÄnderungRückgängigMachen can restore them once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Georg = JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using Microsoft.VisualStudio.Threading;

namespace JallaTia.Klassen
{
    public partial class AuftragsVorschauManager
    {
        #region Konfig
        /// <summary>
        /// Window size on each side of the current job: up to 5 previews on the left and 5 on the
        /// right, so up to 11 previews exist at once.
        /// </summary>
        private const ushort AnzehlDerVorabGeladenenAufträge = 5;
        private const bool AuftragsCacheImmerNachladen = true;
        #endregion
        #region Var
        /// <summary>
        /// Left window: slot i holds the filter entry at AuftragInFilterIndex - 5 + i, so slot 4 is
        /// the direct predecessor; near the start of the filter the lowest slots stay null.
        /// </summary>
        private AuftragsVorschau[] VorladenLinks;
        private AuftragsVorschau AktuellerAuftrag;
        /// <summary>
        /// Right window: slot i holds the filter entry at AuftragInFilterIndex + i + 1, so slot 0
        /// is the direct successor; near the end of the filter the highest slots stay null.
        /// </summary>
        private AuftragsVorschau[] VorladenRechts;

        /// <summary>
        /// Snapshot taken at the start of each AuftragWechseln; the arrays are shallow copies, so
        /// they share their preview objects with the live window.
        /// </summary>
        private AuftragsVorschau[] VorladenLinks_Alt;
        private AuftragsVorschau AktuellerAuftrag_Alt;
        private AuftragsVorschau[] VorladenRechts_Alt;
        private int AuftragInFilterIndex_Alt;

        public List<int> AktuellerFilter { get; private set; }
        /// <summary>
        /// Preview started by the latest move for the entry entering the window; the undo disposes
        /// it because the restored window does not contain it.
        /// </summary>
        private AuftragsVorschau NeuerVorladeAuftrag;

        /// <summary>
        /// Set by an undo and cleared by each move, so a second undo without a move in between does
        /// nothing.
        /// </summary>
        private bool BereitsZurückgesetzt;

        /// <summary>
        /// Position of the current job in AktuellerFilter; -1 until VorladeArraysFüllen has looked
        /// it up.
        /// </summary>
        private int AuftragInFilterIndex;
        #endregion
        #region Klassen
        public partial class AuftragsVorschau : IDisposable
        {
            private static readonly ILogger log = Log.ForContext<AuftragsVorschau>();

            /// <summary>
            /// AuftragWechseln sets this on each preview that becomes current, so every later read
            /// of Auftrag marks the loaded job as a preview.
            /// </summary>
            public bool SetAuftragAlsVorschau { get; set; }

            private Georg.DORRENIX_Auftrag _Auftrag;
            public Georg.DORRENIX_Auftrag Auftrag 
            { 
                get
                {
                    // Every read after the flag is set marks the job as a preview again, even if
                    // IstVorschau was changed in between. A job still loading reads as null.
                    if (SetAuftragAlsVorschau && _Auftrag != null)
                    {
                        _Auftrag.IstVorschau = true;
                    }
                    return _Auftrag;
                }
                private set
                {
                    _Auftrag = value;
                } 
            }

            /// <summary>
            /// Task of the background load; await it before reading Auftrag, which stays null until
            /// the load completes and remains null if it fails or is cancelled.
            /// </summary>
            public Task AuftragTask { get; private set; }

            /// <summary>
            /// Only set by the ID constructor; it also switches on the load logging and makes
            /// Dispose cancel and wait.
            /// </summary>
            private CancellationTokenSource cancellationToken;
            /// <summary>
            /// Wraps an already loaded job: Auftrag is set at once, and the job is also returned
            /// from a Task.Run so AuftragTask can be awaited the same way as for a preview loaded
            /// by ID. Dispose does nothing for such a preview.
            /// </summary>
            public AuftragsVorschau(Georg.DORRENIX_Auftrag Auftrag)
            {
                this.Auftrag = Auftrag;
                RunBackground(Task.Run(() => { return Auftrag; }));
            }
            /// <summary>
            /// Starts loading the job with the given ID in the background and returns before the
            /// load has finished.
            /// </summary>
            public AuftragsVorschau(int AuftragsID)
            {
                cancellationToken = new CancellationTokenSource();
                RunBackground(Konstanten.GeorgRS.Auftragsverwaltung.GetVorschauAuftragAsync(AuftragsID, cancellationToken));
            }
            /// <summary>
            /// Stores the task before the first await, so AuftragTask is already set when the
            /// constructor returns, then stores the result in Auftrag. As async void it is awaited
            /// by no caller; failures and cancellations are caught and logged here, leaving Auftrag
            /// null.
            /// </summary>
            private async void RunBackground(Task<Georg.DORRENIX_Auftrag> t)
            {
                if (cancellationToken != null)
                    log.Debug($"Lade Auftrag. TaskID: {t.Id}");
                AuftragTask = t;
                try
                {
                    Auftrag = await t;
                }
                catch (Exception ex) //abgebrochen (Dispose) oder fehlgeschlagen
                {
                    log.Debug(ex, $"Auftrag nicht geladen. TaskID: {t.Id}");
                    return;
                }
                if (cancellationToken != null)
                    log.Debug($"Auftrag geladen. TaskID: {t.Id}");
            }
            /// <summary>
            /// Cancels a load started by ID and waits for it to end; as async void, the caller
            /// carries on before that wait is done.
            /// </summary>
            public async void Dispose()
            {
                if (cancellationToken != null)
                {
                    cancellationToken.Cancel();
                    try
                    {
                        await AuftragTask;
                    }
                    catch (Exception) //abgebrochen oder fehlgeschlagen, in RunBackground protokolliert
                    { }
                }
            }
        }

        [Serializable()]
        public class EndOfFilterException : System.Exception
        {
            public EndOfFilterException() : base() { }
            public EndOfFilterException(string message) : base(message) { }
            public EndOfFilterException(string message, System.Exception inner) : base(message, inner) { }

            protected EndOfFilterException(System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        }
        #endregion

      
        public enum eRichtung
        {
            Weiter,
            Zurück
        }
        #region Auftragsupdate
        /// <summary>
        /// Waits for the current preview to load, then replaces it with a preview of the given job
        /// only if the job IDs match; otherwise nothing changes. The window arrays are untouched,
        /// and the replacement has SetAuftragAlsVorschau unset, so reading it does not set
        /// IstVorschau.
        /// </summary>
        public async Task UpdateAktuellerAuftragOhneUpdate(Georg.DORRENIX_Auftrag AktuellerAuftragUpdate)
        {
            log.Debug("UpdateAktuellerAuftragOhneUpdate erfolg:");
            await AktuellerAuftrag.AuftragTask;
            if (this.AktuellerAuftrag.Auftrag.AufId == AktuellerAuftragUpdate.AufId)
            {
                log.Debug("Ja");
                AktuellerAuftrag = new AuftragsVorschau(AktuellerAuftragUpdate);
            }
            else
            {
                log.Debug("Nein, IDs unterschiedlich.");

            }
        }


        #endregion

        #region Ctor
        /// <summary>
        /// Throws on a null filter or job. The filter is stored by reference, so appending in
        /// VorladeArraysFüllen changes the caller's list.
        /// </summary>
        public AuftragsVorschauManager(List<int> FilterErgebnis, Georg.DORRENIX_Auftrag AktuellerAuftrag)
        {
            VorladenLinks = new AuftragsVorschau[AnzehlDerVorabGeladenenAufträge];
            VorladenRechts = new AuftragsVorschau[AnzehlDerVorabGeladenenAufträge];
            VorladenLinks_Alt = new AuftragsVorschau[AnzehlDerVorabGeladenenAufträge];
            VorladenRechts_Alt = new AuftragsVorschau[AnzehlDerVorabGeladenenAufträge];
            AuftragInFilterIndex = -1;
            log.Debug("Instanziere AuftragsVorschauManager");
            if (FilterErgebnis == null)
            {
                throw new ArgumentNullException("FilterErgebnis");
            }
            if (AktuellerAuftrag == null)
            {
                throw new ArgumentNullException("AktuellerAuftrag");
            }
            this.AktuellerAuftrag = new AuftragsVorschau(AktuellerAuftrag);
            this.AktuellerFilter = FilterErgebnis;
            // Not awaited: the constructor returns while the lookup and fill still run, so right
            // after construction AuftragInFilterIndex can still be -1 and the windows empty.
            VorladeArraysFüllen();

        }
        /// <summary>
        /// Waits for the current job, finds its ID in the filter and fills both windows by starting
        /// one preview load per neighbouring ID.
        /// </summary>
        private async Task VorladeArraysFüllen()
        {
            if (AktuellerAuftrag != null && AktuellerFilter != null)
            {
                log.Debug("Instanzierung der Vorschau-Arrays");
                await AktuellerAuftrag.AuftragTask;
                int AuftragID = AktuellerAuftrag.Auftrag.AufId;

                AuftragInFilterIndex = AktuellerFilter.IndexOf(AuftragID);

                // A job missing from the filter is appended as its last entry, so the right window
                // stays empty and only the left one is filled.
                if(AuftragInFilterIndex == -1)
                {
                    log.Debug("Auftrag nicht in Filter vorhanden, also Auftrag an das Ende hinzufügen.");
                    AktuellerFilter.Add(AuftragID);
                    AuftragInFilterIndex = AktuellerFilter.Count()-1;
                }

                // Fills from slot 0 outwards; the first index past the end makes the list indexer
                // throw ArgumentOutOfRangeException, which ends the loop and leaves that slot and
                // all later ones null. Example: 8 IDs, current index 4: slots 0 to 2 get indices 5
                // to 7, and slots 3 and 4 stay null.
                try
                {
                    for (int i = 0; i < AnzehlDerVorabGeladenenAufträge; i++)
                    {
                        int v = AktuellerFilter[AuftragInFilterIndex + i + 1];
                        VorladenRechts[i] = new AuftragsVorschau(v);
                    }
                    log.Information("VorladenRechts komplett gefüllt.");
                }
                catch (IndexOutOfRangeException) //Ende des Filters
                { }
                catch (ArgumentOutOfRangeException) //Ende des Filters
                { }

                // Fills from slot 4 downwards so the nearest predecessors start loading first; the
                // first negative index throws and leaves that slot and all lower ones null.
                // Example: current index 2 gives slot 4 index 1, slot 3 index 0, and slots 0 to 2
                // null.
                try
                {
                    for (int i = AnzehlDerVorabGeladenenAufträge-1; i >= 0; i--)
                    {
                        int v = AktuellerFilter[(AuftragInFilterIndex - AnzehlDerVorabGeladenenAufträge) + i];
                        VorladenLinks[i] = new AuftragsVorschau(v);
                    }
                    log.Information("VorladenLinks komplett gefüllt.");
                }
                catch (IndexOutOfRangeException) //Ende des Filters
                { }
                catch (ArgumentOutOfRangeException) //Ende des Filters
                { }
            }
        }
        #endregion ctor

        /// <summary>
        /// Moves the window one entry in the given direction and returns the preview that becomes
        /// current, which may still be loading. Throws EndOfFilterException when there is no
        /// neighbour that way; by then the snapshot for the undo has already been taken.
        /// </summary>
        public AuftragsVorschau AuftragWechseln(eRichtung Richtung)
        {
            log.Debug($"Auftrag wechseln des Vorschaumanagers gestartet. Richtung: {Richtung}");
            AuftragsVorschau Ergebnis = null;

            AuftragsVorschau Merker;
            AuftragsVorschau Temp = null;


            // Copies are needed because the loops below write into the live arrays in place.
            VorladenLinks_Alt = (AuftragsVorschau[])VorladenLinks.Clone();
            AktuellerAuftrag_Alt = AktuellerAuftrag;
            VorladenRechts_Alt = (AuftragsVorschau[])VorladenRechts.Clone();
            AuftragInFilterIndex_Alt = AuftragInFilterIndex;

            switch (Richtung)
            {
                case eRichtung.Weiter:
                    // Right slot 0 is the direct successor; null means the filter has no further
                    // entry.
                    Ergebnis = VorladenRechts.FirstOrDefault();
                    if (Ergebnis == null)
                    {
                        throw new EndOfFilterException("Ende des aktuellen Auftragsfilters erreicht.");
                    }

                    AuftragInFilterIndex += 1;
                    try
                    {
                        log.Debug("Lade nächste Vorschau aus Datenbank.");
                        // After the increment, index + 5 is the entry just beyond the new right
                        // window. Example: 12 IDs, current index 5, right window 6 to 10: the
                        // index becomes 6 and ID index 11 starts loading. At the end of the filter
                        // the indexer throws, Temp stays null and a null enters the right window.
                        Temp = new AuftragsVorschau(AktuellerFilter[AuftragInFilterIndex + AnzehlDerVorabGeladenenAufträge]);
                        NeuerVorladeAuftrag = Temp;
                        log.Information("Vorschau nachladen initialisiert.");
                    }
                    catch (IndexOutOfRangeException) //Ende des Filters
                    {
                        log.Information("Keine Aufträge zum nachladen vorhanden.");
                    }
                    catch (ArgumentOutOfRangeException) //Ende des Filters
                    {
                        log.Information("Keine Aufträge zum nachladen vorhanden.");
                    }

                    // Rotates Temp through the right window from slot 4 down: the new preview
                    // lands in slot 4, each slot takes its right neighbour, and the old slot 0
                    // comes out in Temp.
                    for (int i = AnzehlDerVorabGeladenenAufträge - 1; i >= 0; i--)
                    {
                        Merker = Temp;
                        Temp = VorladenRechts[i];
                        VorladenRechts[i] = Merker;
                    }
                    // The old successor becomes current, and the old current preview is carried on
                    // into the left window.
                    Merker = Temp;
                    Temp = AktuellerAuftrag;
                    AktuellerAuftrag = Merker;
                    AktuellerAuftrag.SetAuftragAlsVorschau = true;
                    // Same rotation on the left window: the old current preview enters slot 4, and
                    // the old slot 0, now six behind, comes out in Temp and is disposed. In the
                    // example the left window goes from indices 0–4 to 1–5.
                    for (int i = AnzehlDerVorabGeladenenAufträge - 1; i >= 0; i--)
                    {
                        Merker = Temp;
                        Temp = VorladenLinks[i];
                        VorladenLinks[i] = Merker;
                    }
                    Temp?.Dispose();
                    log.Information("Verschieben erfolgreich.");

                    break;
                case eRichtung.Zurück:
                    // Left slot 4 is the direct predecessor; null means the start of the filter.
                    Ergebnis = VorladenLinks.LastOrDefault();
                    if (Ergebnis == null)
                    {

                        throw new EndOfFilterException("Anfang des aktuellen Auftragsfilters erreicht.");
                    }
                   
                    AuftragInFilterIndex -= 1;
                    try
                    {
                        log.Debug("Lade nächste Vorschau aus Datenbank.");
                        // index - 5 is the entry just before the new left window; a negative index
                        // throws and leaves Temp null.
                        Temp = new AuftragsVorschau(AktuellerFilter[AuftragInFilterIndex - AnzehlDerVorabGeladenenAufträge]);
                        NeuerVorladeAuftrag = Temp;
                        log.Information("Vorschau nachladen initialisiert.");
                    }
                    catch (IndexOutOfRangeException) //Ende des Filters
                    {
                        log.Information("Keine Aufträge zum nachladen vorhanden.");
                    }
                    catch (ArgumentOutOfRangeException) //Ende des Filters
                    {
                        log.Information("Keine Aufträge zum nachladen vorhanden.");
                    }

                    // Mirror of the forward move: the new preview enters left slot 0, the old slot
                    // 4 becomes current, the old current preview enters right slot 0 and the old
                    // right slot 4 is disposed.
                    for (int i = 0; i < AnzehlDerVorabGeladenenAufträge; i++)
                    {
                        Merker = Temp;
                        Temp = VorladenLinks[i];
                        VorladenLinks[i] = Merker;
                    }
                    Merker = Temp;
                    Temp = AktuellerAuftrag;
                    AktuellerAuftrag = Merker;
                    AktuellerAuftrag.SetAuftragAlsVorschau = true;
                    for (int i = 0; i < AnzehlDerVorabGeladenenAufträge; i++)
                    {
                        Merker = Temp;
                        Temp = VorladenRechts[i];
                        VorladenRechts[i] = Merker;
                    }
                    Temp?.Dispose();

                    log.Information("Verschieben erfolgreich.");
                    break;
            }


            // Allows one undo of this move.
            BereitsZurückgesetzt = false;

            return Ergebnis;
        }

        /// <summary>
        /// Restores the window and AuftragInFilterIndex saved at the start of the last
        /// AuftragWechseln and disposes the job that move started loading.
        /// </summary>
        public Task LetzteÄnderungRückgängigMachen()
        {
            // The snapshot arrays become the live ones instead of being copied back; the work is
            // synchronous, so a completed task is returned.
            if (!BereitsZurückgesetzt)
            {
                log.Information("Letzte Änderung rückgängig machen.");
                BereitsZurückgesetzt = true;
                NeuerVorladeAuftrag?.Dispose();
                VorladenLinks = VorladenLinks_Alt;
                AktuellerAuftrag = AktuellerAuftrag_Alt;
                VorladenRechts = VorladenRechts_Alt;
                AuftragInFilterIndex = AuftragInFilterIndex_Alt;
            }
            return Task.CompletedTask;
        }

        #region Logging
        private static readonly ILogger log = Log.ForContext<AuftragsVorschauManager>();
        #endregion
    }
}
