/*
 * Keeps one employee's clock-in and pause entries for one day in memory and books new ones.
 * RefreshAsync loads the entries for MitarbeiterId and Datum from the db connection into
 * DbEinträge, and the status, start time and all totals are read from that collection. The stamp
 * methods use the last loaded entry to decide what to write, write through db, then reload.
 * RefreshAsync therefore has to run after construction before status or stamping give meaningful
 * results, since a new instance starts empty and reports NichtGestartet.
 */
using IXRITRA.Logging;

using Serilog;

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace JallaTia.Data.TIM.Zeitkonto
{
    public class ZeitkontoTerminal
    {
        ILogger logger = Log.ForContext<ZeitkontoTerminal>();
        /// <summary>
        /// The status and stamp logic treats the last element as the current entry, so it relies on
        /// the order the db returns.
        /// </summary>
        public ObservableCollection<ZeitkontoEintrag> DbEinträge { get; private set; } = new ObservableCollection<ZeitkontoEintrag>();



        /// <summary>
        /// Derived from the last entry only: none loaded gives NichtGestartet, a closed last entry
        /// gives Ende, an open attendance gives InArbeit and an open pause gives InPause.
        /// </summary>
        public eAktuellerStatus AktuellerStatus
        {
            get
            {
                if (this.DbEinträge.Any())
                {
                    var letzterItm = this.DbEinträge.Last();
                    if (letzterItm.Ende != null)
                    {
                        return eAktuellerStatus.Ende;
                    }

                    switch (letzterItm.Tätigkeit)
                    {
                        case eZeitArt.Anwesendheit:
                            return eAktuellerStatus.InArbeit;
                        case eZeitArt.Pause:
                            return eAktuellerStatus.InPause;

                        default:
                            break;
                    }
                }
                else
                {
                    return eAktuellerStatus.NichtGestartet;
                }
                // Reached only when the last entry is open and its Tätigkeit is neither of the two
                // handled kinds.
                return eAktuellerStatus.undefiniert;
            }
        }

        public TimeSpan GetArbeitszeit() => GetEintragsZeit(eZeitArt.Anwesendheit);
        public TimeSpan GetPausenzeit() => GetEintragsZeit(eZeitArt.Pause);

        /// <summary>
        /// Unlike TotalZeit and Pausenzeit, this counts open entries up to now: with 08:00–12:00
        /// closed and an attendance open since 12:30, at 13:00 the work time is 4:30.
        /// </summary>
        private TimeSpan GetEintragsZeit(eZeitArt eintragsart)
        {
            TimeSpan summe = new TimeSpan();
            var passendeEinträge = this.DbEinträge.Where(x => x.Tätigkeit == eintragsart);
            foreach (var itm in passendeEinträge)
            {
                if (itm.Ende != null)
                {
                    summe = summe.Add(itm.GetZeitSpanne().Value);
                }
                else
                {   //ist aktuell angemeldet
                    summe = summe.Add(DateTime.Now.Subtract(itm.Start));
                }
            }
            return summe;
        }


        /// <summary>
        /// The start of the first loaded entry, or null when there are none.
        /// </summary>
        public DateTime? AngemeldetSeit
        {
            get
            {
                if (this.DbEinträge.Any())
                {
                    return this.DbEinträge.ElementAt(0).Start;
                }
                return null;
            }
        }

        /// <summary>
        /// Null when no entries are loaded.
        /// </summary>
        public ZeitkontoEintrag AktuellerEintrag => this.DbEinträge.LastOrDefault();


        /// <summary>
        /// Set once in the constructor; together with MitarbeiterId it selects which entries
        /// RefreshAsync loads.
        /// </summary>
        public DateTime Datum { get; private set; }
        public int MitarbeiterId { get; private set; }

        /// <summary>
        /// Closed attendance; breaks are booked as separate entries between attendances and are
        /// not part of it. Open entries are left out.
        /// </summary>
        public TimeSpan IstZeit
        {
            get
            {
                return this.TotalZeit;
            }
        }

        /// <summary>
        /// Sums closed attendance entries only; IstZeit returns the same value.
        /// </summary>
        public TimeSpan TotalZeit
        {
            get
            {
                TimeSpan _großesKonto = new TimeSpan();
                foreach (ZeitkontoEintrag itm in this.DbEinträge)
                {
                    if (itm.Ende != null)
                    {
                        var OptZeitspanne = itm.GetZeitSpanne();
                        if (OptZeitspanne != null && itm.Tätigkeit == eZeitArt.Anwesendheit)
                        {
                            _großesKonto = _großesKonto.Add(OptZeitspanne.Value);
                        }
                    }
                }
                return _großesKonto;
            }
        }

        /// <summary>
        /// Sums closed pause entries only, so a pause still running adds nothing here but does
        /// count in GetPausenzeit.
        /// </summary>
        public TimeSpan Pausenzeit
        {
            get
            {
                TimeSpan _großesKonto = new TimeSpan();
                foreach (ZeitkontoEintrag itm in this.DbEinträge)
                {
                    if (itm.Ende != null)
                    {
                        var OptZeitspanne = itm.GetZeitSpanne();
                        if (OptZeitspanne != null && itm.Tätigkeit == eZeitArt.Pause)
                        {
                            _großesKonto = _großesKonto.Add(OptZeitspanne.Value);
                        }
                    }
                }
                return _großesKonto;
            }
        }

        /// <summary>
        /// stempelt den Benutzer ein
        /// </summary>
        public async Task EinstempelnAsync(DateTime uhrzeit)
        {
            var Einträge = this.DbEinträge;
            // Books only when nothing is open; if the last entry is still open nothing is written,
            // but the list is still reloaded.
            if (!Einträge.Any() || Einträge.Last().Ende != null)
            {
                //DB aktualisieren
                if (Einträge.LastOrDefault()?.Ende.HasValue ?? false)
                {
                    // After an earlier clock-out, the gap until the new clock-in is recorded as a
                    // closed pause: with the last end at 12:00, a clock-in at 12:30 books a pause
                    // 12:00–12:30 before the new attendance.
                    var PauseEintrag = new ZeitkontoEintrag()
                    {
                        BenutzerId = this.MitarbeiterId,
                        Start = Einträge.Last().Ende.Value,
                        Ende = uhrzeit,
                        Tätigkeit = eZeitArt.Pause
                    };
                    // The value returned by the db call is stored as the entry's Id.
                    PauseEintrag.Id = await this.db.AddOrUpdateBenutzerAnwesenheitAsync(PauseEintrag);
                }

                // The new attendance has no Ende, so AktuellerStatus turns to InArbeit after the
                // reload.
                ZeitkontoEintrag eintrag = new ZeitkontoEintrag()
                {
                    BenutzerId = this.MitarbeiterId,
                    Start = uhrzeit,
                    Tätigkeit = eZeitArt.Anwesendheit
                };
                eintrag.Id = await this.db.AddOrUpdateBenutzerAnwesenheitAsync(eintrag);
            }
            await RefreshAsync();
        }

        /// <summary>
        /// stempelt den Benutzer ein
        /// </summary>
        public async Task EinstempelnAsync()
        {
            // Keeps the terminal's day and takes only the clock time from now, so stamping on a
            // terminal opened for another day books on that day.
            await EinstempelnAsync(this.Datum.Date.Add(DateTime.Now.TimeOfDay));
        }

        /// <summary>
        /// stempelt den Benutzer aus
        /// </summary>
        public async Task AusstempelnAsync()
        {
            // Unlike the parameterless clock-in, this uses the full current timestamp, not Datum's
            // day.
            await this.AusstempelnAsync(DateTime.Now);
        }

        /// <summary>
        /// stempelt den Benutzer aus
        /// </summary>
        public async Task AusstempelnAsync(DateTime datumUhrzeit)
        {
            var letzterEintrag = this.DbEinträge.LastOrDefault();

            if (letzterEintrag != null)
            {
                // An open attendance is closed in place and written back.
                if (letzterEintrag.Ende == null && letzterEintrag.Tätigkeit == eZeitArt.Anwesendheit)
                {   //Arbeitszeit nur erfassen wenn von den letzten Buchungen auch keine im Pausenstatus ist!
                    letzterEintrag.Ende = datumUhrzeit;
                    letzterEintrag.Id = await this.db.AddOrUpdateBenutzerAnwesenheitAsync(letzterEintrag);
                }
                else if (letzterEintrag.Ende == null && letzterEintrag.Tätigkeit == eZeitArt.Pause)
                {
                    // An open pause is closed at the requested moment and written back.
                    letzterEintrag.Ende = datumUhrzeit;
                    letzterEintrag.Id = await this.db.AddOrUpdateBenutzerAnwesenheitAsync(letzterEintrag);

                    //Arbeitszeitende buchen
                    letzterEintrag = new ZeitkontoEintrag()
                    {
                        BenutzerId = this.MitarbeiterId,
                        Start = datumUhrzeit,
                        Ende = datumUhrzeit,
                        Tätigkeit = eZeitArt.Anwesendheit
                    };
                }
            }
            // Reloads in every case, including when nothing matched and nothing was written.
            await this.RefreshAsync();
        }

        private iGEORGRsVerbindung db;
        /// <summary>
        /// Without a connection argument the shared Datenbank.Current is used; no entries are
        /// loaded here.
        /// </summary>
        public ZeitkontoTerminal(int MitarbeiterId, DateTime Datum, iGEORGRsVerbindung db = null)
        {
            if (db == null)
            {
                this.db = Datenbank.Current;
            }
            else
            {
                this.db = db;
            }
            this.MitarbeiterId = MitarbeiterId;
            this.Datum = Datum;
        }

        [ExcludeFromCodeCoverage]
        public async Task RefreshAsync()
        {
            try
            {
                SerilogExtension.TraceStart(logger);
                // Loads the entries for this employee and day.
                var itms = await this.db.GetGeorgBenutzerAnwesenheitAsync(this.MitarbeiterId, this.Datum);
                if (this.DbEinträge == null)
                {
                    this.DbEinträge = new ObservableCollection<ZeitkontoEintrag>();
                }
                else
                {
                    // Clearing and refilling keeps the same collection instance, so observers of
                    // CollectionChanged see a reset followed by one add per item and keep their
                    // binding.
                    this.DbEinträge.Clear();
                }
                // A null result leaves the collection empty.
                if (itms != null)
                {
                    foreach (var item in itms)
                    {
                        this.DbEinträge.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; the entries loaded before are kept.
                logger.Error(ex);
            }
        }

    }
}
