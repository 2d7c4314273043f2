/*
 * Static helpers for a Xamarin.Forms app. They cover APK update checks, connectivity queries,
 * dialing, maps, audio, platform service calls and the handling of scanned orders. The main path
 * starts in AuftragScannenAsync, which scans a QR code, records cancellation in
 * lastAuftragScannenAbbruch and hands the order to NeuerAuftragSpeichernAsync. That method fills
 * in coordinates through AuftragskoordinatenLadenAsync (GPS first, then geocoding), merges the
 * order into DATEN.alleAufträge while keeping the existing TIM_Stundenzettel, saves it and toggles
 * the Stechuhr entry. AuftragNachladenAsync replaces an order with a server copy when an external
 * server is configured, and AuftragNachladenUndSpeichernAsync saves that copy back into the shared
 * list. Shared state is DATEN.alleAufträge, DATEN.Programmparameter and the static cancellation
 * flag.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using JallaTia.CompilerErweiterung;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Klassen;
using JallaTia.Manager;


using IXRITRA.Logging;
using IXRITRA.XF;
using IXRITRA.XF.Forms.Progress;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Funktionen.Geolocation;
using IXRITRA.XF.Klassen.Updater;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia
{
    /// <summary>
    /// Every member is static and the constructor does nothing, so callers use the class without
    /// creating instances.
    /// </summary>
    public class KonstantenUndFunktionen
    {
        /// <summary>
        /// Logger with this class as context, shared by all static methods except
        /// NeuerAuftragSpeichernAsync, which creates a local logger with the same context.
        /// </summary>
        private static readonly Serilog.ILogger log = Serilog.Log.ForContext<JallaTia.KonstantenUndFunktionen>();
   
        /// <summary>
        /// Written only by AuftragScannenAsync. It is true after a scan that was cancelled,
        /// returned null or threw, and false only when the scanner returned a result whose Abbruch
        /// is false.
        /// </summary>
        public static bool lastAuftragScannenAbbruch = false;

        public KonstantenUndFunktionen()
        { }

        /// <summary>
        /// Returns true only when an update was found and the install dialog was shown and closed.
        /// No network, a skipped automatic check, no update and any exception all yield false.
        /// Passing true for überprüfungErzwingen runs the check regardless of
        /// AutomatischUpdatePrüfung, shows a progress form and reports when the version is current.
        /// </summary>
        public static async Task<bool> CheckForUpdateAsync(ContentPage page, bool überprüfungErzwingen)
        {
            log.TraceStart();
            try
            {
                // The installation mode is set on ApkUpdater before every check, so the updater
                // installs through an intent whichever caller triggers it.
                IXRITRA.XF.Klassen.Updater.ApkUpdater.InstallationsModus = IXRITRA.XF.Klassen.Updater.InstallationsModus.PER_INTENT;
                if (Netzwerk.IsNetworkConnectionAvailable)
                {
                    ApkUpdater updater = new();
                    // A non-forced call checks only when AutomatischUpdatePrüfung is set; the flag
                    // is cleared before the check runs, even if the check later fails.
                    if (überprüfungErzwingen || updater.AutomatischUpdatePrüfung)
                    {
                        updater.AutomatischUpdatePrüfung = false;
                        // The progress form exists only for forced checks and stays null
                        // otherwise, which is why it is closed with ?. below.
                        frmProgress frmProgress = null;
                        if (überprüfungErzwingen)
                        {
                            frmProgress = new();
                            frmProgress.Show("Updates werden untersucht");
                        }
                        ApkUpdateInfo updateInfo = await updater.IstUpdateVerfügbar();
                        frmProgress?.Close();
                        if (updateInfo.UpdateVerfügbar)
                        {
                            // Awaits the install dialog before reporting true, so callers continue
                            // only after the user has left it.
                            await new JallaTia.Forms.Updater.ctrlUpdateInstallieren(updater, updateInfo).ShowDialog(page, true);
                            return true;
                        }
                        else
                        {
                            if (überprüfungErzwingen)
                            {
                                await Shell.Current.CurrentPage.DisplayAlert("", "Sie verwenden die neueste Version", "OK");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, is shown to the user instead
                // of being logged.
                await Application.Current.MainPage.DisplayAlert("", ex.ToString(), "OK");
            }
            return false;
        }

        public static async Task SperrMeldungAsync(DORRENIX_Auftrag_Sperrinformation Info)
        {
            // Looks up the user who holds the lock by GesperrtVon. When no user is found, a
            // generic message without a name or title is shown; the same text is always logged
            // before the alert.
            var sperrer = DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(Info.GesperrtVon);
            if (sperrer == null)
            {
                log.Information("Der Auftrag ist im Innendienst gesperrt. Sie können keine Notizen bearbeiten.");
                await Shell.Current.DisplayAlert("", "Der Auftrag ist im Innendienst gesperrt. Sie können keine Notizen bearbeiten.", "OK");
            }
            else
            {
                log.Information($"Der Auftrag ist im Innendienst von Benutzer '{sperrer}' gesperrt.\n Sie können keine Notizen bearbeiten.");
                await Shell.Current.DisplayAlert("Auftrag gesperrt", $"Der Auftrag ist im Innendienst von Benutzer '{sperrer}' gesperrt.\n Sie können keine Notizen bearbeiten.", "OK");
            }
        }

        /// <summary>
        /// Scales s by the display density, with a floor of 3.0. For example, density 2.0 and s =
        /// 10 give 30, and density 3.5 and s = 3.3 give 11.55, which the int cast truncates to 11.
        /// </summary>
        public static int GrößeBerechnen(double s)
        {
            DisplayInfo di = DeviceDisplay.MainDisplayInfo;
            double Density = di.Density;
            if (Density < 3.0)
            {
                Density = 3.0;
            }
            return (int)(Density * s);
        }

        /// <summary>
        /// Behaves like ImInternet: true only for NetworkAccess.Internet, so constrained, local or
        /// absent access all return false.
        /// </summary>
        public static bool CheckInternetConnection()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                return true;
            return false;
        }

        public static bool ImInternet()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        /// <summary>
        /// True when any active connection profile is WiFi, whether or not that connection reaches
        /// the internet.
        /// </summary>
        public static bool ImWifi()
        {
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                return true;
            return false;
        }

        /// <summary>
        /// Uses the shared Konstanten.HttpClient; HTTP and network errors are not caught here and
        /// reach the caller.
        /// </summary>
        public static async Task<byte[]> DownloadDataAsync(Uri URL)
        {
            byte[] bReturn = await Konstanten.HttpClient.GetByteArrayAsync(URL);
            return bReturn;
        }

        /// <summary>
        /// Plays the scanner beep if the sound file loads. All exceptions are swallowed, so an
        /// audio failure never interrupts callers such as AuftragskoordinatenLadenAsync.
        /// </summary>
        public static void Beep()
        {
            try
            {
                var player = Plugin.SimpleAudioPlayer.CrossSimpleAudioPlayer.Current;
                if (player.Load("Scanner_Beep.wav"))
                    player.Play();
            }
            catch { }
        }

        public static async Task<string> DownloadStringAsync(string URL)
        {
            // UriBuilder accepts strings without a scheme and then assumes http, so a bare host
            // name still produces a usable Uri.
            Uri U = new UriBuilder(URL).Uri;
            // The body is always decoded as UTF-8, regardless of any charset the response
            // declares.
            var encoding = System.Text.Encoding.UTF8;
            byte[] bReturn = await DownloadDataAsync(U);
            var dString = encoding.GetString(bReturn);
            return dString;
        }

        public static async Task<string> DownloadStringAsync(Uri URL)
        {
            var encoding = System.Text.Encoding.UTF8;
            byte[] bReturn = await DownloadDataAsync(URL);
            var dString = encoding.GetString(bReturn);
            return dString;
        }

        /// <summary>
        /// Collects every file and directory under DATEN.Datenpfad recursively and passes the whole
        /// list to the platform service in one call; an empty folder yields an empty array.
        /// </summary>
        public static void DateiSystemIndexAufbauen()
        {
            string[] entries = System.IO.Directory.GetFileSystemEntries(DATEN.Datenpfad, "*", System.IO.SearchOption.AllDirectories);
            DateiSystemIndexAufbauen(entries);
        }

        public static void DateiSystemIndexAufbauen(string Pfad)
        {
            DateiSystemIndexAufbauen(new string[] { Pfad });
        }

        public static void DateiSystemIndexAufbauen(string[] Pfad)
        {
            // The platform implementation is resolved through DependencyService on every call; the
            // other service wrappers below do the same.
            DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>().DateiSystemAktualisieren(Pfad);
        }

        public static int GetScreenOrientation()
        {
            // Returns whatever integer the platform service reports; its meaning is defined by
            // that implementation.
            return DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>().GetScreenOrientation();
        }

        public static void TelefonierenBenachrichtiung(string Name, string Nummer)
        {
            DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>().TelefonierenBenachrichtiung(Name, Nummer);
        }

        public static void TelefonnummerWählen(string Nummer)
        {
            // Dials with an empty prefix.
            TelefonnummerWählen(string.Empty, Nummer);
        }

        public static void TelefonnummerWählen(string Präfix, string Nummer)
        {
            log.TraceStart();
            // The prefix and number are joined without a separator. For example, prefix "0" and
            // number "123" open "tel:0123".
            log.Debug("Nummer {0}", Präfix + Nummer);
            try
            {
                Browser.OpenAsync("tel:" + Präfix + Nummer);
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                log.Warning(fnsEx, "Telefonanruf nicht unterstützt");
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        public static async Task NavigationStarten(DORRENIX_Auftrag Auftrag)
        {
            // Navigation starts only for a present and valid coordinate; otherwise the method
            // returns silently with no message.
            if (Auftrag.Koordinate != null && Auftrag.Koordinate.istOKUndKoordinateVorhanden())
            {
                var KoordinateWGS84 = Auftrag.Koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                // X of the geographic coordinate is passed as latitude and Y as longitude. This
                // matches AuftragskoordinatenLadenAsync, which builds geographic coordinates as
                // (Latitude, Longitude).
                var coordinates = new Location(KoordinateWGS84.X, KoordinateWGS84.Y);
                var options = new MapLaunchOptions { Name = "Auftrag " + Auftrag.Auftragsnummer, NavigationMode = NavigationMode.Driving };
                await Map.OpenAsync(coordinates, options);
            }
        }

        /// <summary>
        /// Tries a valid coordinate first, then the geocoded first match of the order's location
        /// text, and alerts the user when neither gives a location. NavigationMode.None only shows
        /// the place.
        /// </summary>
        public static async Task InGoogleMapsAnzeigenAsync(DORRENIX_Auftrag Auftrag)
        {
            var options = new MapLaunchOptions { Name = "Auftrag " + Auftrag.Auftragsnummer, NavigationMode = NavigationMode.None };
            Location location = null;
            if (Auftrag.Koordinate != null && Auftrag.Koordinate.istOKUndKoordinateVorhanden())
            {
                var KoordinateWGS84 = Auftrag.Koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                location = new Location(KoordinateWGS84.X, KoordinateWGS84.Y);
            }
            else if (Auftrag.HatLage())
            {
                var r = await Geocoding.GetLocationsAsync(Auftrag.GetLage());
                // An empty geocoding result makes FirstOrDefault return null, which leads to the
                // alert below.
                location = r.FirstOrDefault();
            }

            if (location != null)
            {
                await Map.OpenAsync(location, options);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_AuftragOhneLageOderKoordinate, Konstanten.Texte.Dialoge_OK);
            }
        }

        public static async Task InGoogleMapsAnzeigenAsync(string Name, Koordinate koordinate)
        {
            // A null coordinate opens nothing and shows no message.
            if (koordinate != null)
            {
                var KoordinateWGS84 = koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                var location = new Location(KoordinateWGS84.X, KoordinateWGS84.Y);
                var options = new MapLaunchOptions { Name = Name, NavigationMode = NavigationMode.None };
                await Map.OpenAsync(location, options);
            }
        }

        /// <summary>
        /// Auftrag wird Qr-Codes gescannt
        /// </summary>
        /// <param name="direktÖffnen">Auftrag wird direkt im Stechuhr-Timeline angezeigt, ab hier kann nichts mehr verändert werden</param>
        /// <param name="MitZeiterfassung">Der Stechuhreintrag wird in der Zeiterfassung angezeigt</param>
        public static async Task<bool> AuftragScannenAsync(bool direktÖffnen, bool MitZeiterfassung)
        {
            // Returns true only when the scan was not cancelled and NeuerAuftragSpeichernAsync
            // reports success; direktÖffnen and MitZeiterfassung are passed through unchanged.
            log.ForContext<KonstantenUndFunktionen>().Debug("AuftragScannen");
            try
            {
                QrCodeScanner scanner = new();
                //Qr-Code scannen
                var auftrag = await scanner.ScanGEORGAuftrag();
                // The flag is set to true before the result is examined, so a null result or a
                // later exception counts as a cancellation.
                lastAuftragScannenAbbruch = true;
                if (auftrag != null)
                {
                    lastAuftragScannenAbbruch = auftrag.Abbruch;
                    if (!auftrag.Abbruch)
                    {
                        return await NeuerAuftragSpeichernAsync(auftrag.Result, direktÖffnen, MitZeiterfassung);
                    }
                }
                else
                {
                    lastAuftragScannenAbbruch = true;
                }
                return false;
            }
            catch (Exception ex)
            {
                lastAuftragScannenAbbruch = true;
                IXRITRA.Logging.SerilogExtension.Error(log.ForContext<JallaTia.KonstantenUndFunktionen>(), ex);
                // Any scan or save failure is logged and shown with its full exception text, then
                // reported as false.
                await Application.Current.MainPage.DisplayAlert("Fehler", ex.ToString(), "OK");
                return false;
            }
        }

        public static async Task<DORRENIX_Auftrag> AuftragNachladenUndSpeichernAsync(DORRENIX_Auftrag auftrag)
        {
            // The progress form is disposed when this method ends, which also ends it on the
            // success path, where AuftragNachladenAsync leaves it open.
            using var frmp = new frmProgress();
            var Ergebnis = await AuftragNachladenAsync(auftrag, frmp);
            // The result is null only when the order passed in was null, because
            // AuftragNachladenAsync otherwise returns either the server copy or the original
            // order.
            if (Ergebnis != null)
            {
                await Ergebnis.SpeichernAsync();
                // The loop does not stop at the first match, so every list entry with the same
                // AuftragsnummerIntern is replaced by the same reloaded object.
                for (int i = 0; i <= DATEN.alleAufträge.Count - 1; i++)
                {
                    if (DATEN.alleAufträge[i].AuftragsnummerIntern == Ergebnis.AuftragsnummerIntern)
                    {
                        var STZ = DATEN.alleAufträge[i].TIM_Stundenzettel;    //TIM nicht überschreiben
                        DATEN.alleAufträge[i] = Ergebnis;
                        // The list entry's own time sheet is restored. The reloaded object carries
                        // the sheet of the order passed in, which may differ from the list copy.
                        DATEN.alleAufträge[i].TIM_Stundenzettel = STZ;
                    }
                }
            }
            return Ergebnis;
        }

        /// <summary>
        /// Returns the server copy when the settings exist, an external server is configured with a
        /// URL, internet is available, the server answers and the fetch succeeds. Otherwise it
        /// returns the order passed in unchanged. The progress form is closed on most paths without
        /// a server copy, but it stays open on success and when an incomplete-check branch is
        /// skipped, so the caller must dispose it.
        /// </summary>
        public static async Task<DORRENIX_Auftrag> AuftragNachladenAsync(DORRENIX_Auftrag auftrag, frmProgress frmp)
        {
            frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_AuftragNachladen;
            if (auftrag != null)
                log.Information("Auftrag nachladen " + auftrag.Auftragsnummer);
            else
                log.Information("Auftrag NOTHING; kann nicht nachgeladen werden");
            DORRENIX_Programmparameter Einstellung = DATEN.Programmparameter;
            // Without Programmparameter nothing can be fetched; the form is closed and the order
            // returned as it came in.
            if (Einstellung != null)
            {
                if (Einstellung.JallaTiaServerExtern)
                {
                    log.Information("Einstellung.GeorgOnlineUrl: " + Einstellung.JallaTiaServer);
                    if (!string.IsNullOrWhiteSpace(Einstellung.JallaTiaServer))
                    {
                        //DORRENIX OnlineURL konfiguriert; ermittle ob OnlineURL erreichbar ist
                        if (CheckInternetConnection())
                        {
                            DORRENIX_Auftrag Ergebnis = null;
                            // A new handler and connection are created per call and disposed when
                            // the block ends, before the result is processed.
                            using (var server = GEORG_Connect.Connect(new System.Net.Http.HttpClientHandler()))
                            {
                                if (await server.IstVerbundenAsync())
                                {
                                    // A positive AufId selects the fetch by id; otherwise the
                                    // fetch uses AuftragsnummerIntern.
                                    if (auftrag.AufId > 0)
                                    {
                                        Ergebnis = await server.Auftragsverwaltung.GetKurzAuftragAsync(auftrag.AufId, new System.Threading.CancellationTokenSource());
                                    }
                                    else
                                    {
                                        Ergebnis = await server.Auftragsverwaltung.GetKurzAuftragAsync(auftrag.AuftragsnummerIntern);
                                    }
                                    // Server coordinates are converted to the geographic system,
                                    // so stored orders hold the same system as coordinates built
                                    // by AuftragskoordinatenLadenAsync.
                                    if (Ergebnis != null && Ergebnis.Koordinate != null && Ergebnis.Koordinate.istOKUndKoordinateVorhanden())
                                        if(Ergebnis.Koordinate.Koordinatensystem != Koordinate.KoordSystem.Geogr)
                                        {
                                            Ergebnis.Koordinate = Ergebnis.Koordinate.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                                        }
                                }
                            }
                            log.Information("GetGeorgAuftragAsync("+auftrag.AuftragsnummerIntern+")");
                            // A null result, from an unreachable server or an empty fetch, is only
                            // logged. No alert is shown, and the original order is returned.
                            if (Ergebnis == null)
                            {
                                frmp.Close();
                                log.Information("Fehler beim herunterladen der Auftragsinformationen");
                            }
                            else
                            {
                                try
                                {
                                    // The local time sheet is carried onto the server copy,
                                    // because the server copy does not keep it.
                                    Ergebnis.TIM_Stundenzettel = auftrag.TIM_Stundenzettel;
                                    // When the local order has exactly five master data fields,
                                    // the fifth one, the stamp time, replaces index 4 of the
                                    // server copy. If the server copy has fewer fields, the
                                    // exception is caught and the server copy is still used; its
                                    // time sheet is already set at that point.
                                    if (auftrag.Stammdatenfelder.Count == 5)
                                    {
                                        var Stechzeit = auftrag.Stammdatenfelder[4];
                                        auftrag = Ergebnis;
                                        auftrag.Stammdatenfelder[4] = Stechzeit;
                                    }
                                    else
                                    {
                                        auftrag = Ergebnis;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    log.Information(ex.ToString());
                                    auftrag = Ergebnis;
                                }
                            }
                        }
                        else if (!auftrag.FürDORRENIXVollständig)
                        {
                            frmp.Close();
                            log.Information("Sie sind nicht mit dem Internet verbunden");
                            await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_NichtImInternet, Konstanten.Texte.Dialoge_OK);
                        }
                    }
                    else if (!auftrag.FürDORRENIXVollständig)
                    {
                        frmp.Close();
                        log.Information("Bitte konfigurieren Sie in Ihrem GEORG Ihren Kunden-Online-Modul Zugang um diesen Qr-Code einlesen zu können");
                        await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_OKMZugangDefinieren, Konstanten.Texte.Dialoge_OK);
                    }
                }
                else
                {
                    // With JallaTiaServerExtern off, no server is contacted and the order is
                    // returned as it came in.
                    frmp.Close();
                }
            }
            else
            {
                frmp.Close();
            }
            return auftrag;
        }

        /// <summary>
        /// Prozedur wird aufgerufen, nachdem der Qr-Code des DORRENIX-Auftrags gescannt wurde
        /// </summary>
        public static async Task<bool> NeuerAuftragSpeichernAsync(DORRENIX_Auftrag auftrag, bool direktÖffnen, bool MitZeiterfassung)
        {
            // This local logger shadows the static field but has the same context.
            Serilog.ILogger log = Serilog.Log.ForContext<JallaTia.KonstantenUndFunktionen>();
            try
            {
                log.Debug("NeuerAuftragSpeichern");
                // A null order means no valid QR code was read; the user is alerted and false
                // returned before anything is stored.
                if (auftrag == null)
                {
                    log.Information("NeuerAuftragSpeichern: kein gültigen DORRENIX-Auftrags Qr-Code eingescannt");
                    await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_KeinGültigerAuftragsQRCode, Konstanten.Texte.Dialoge_OK);
                    return false;
                }
                log.Information("NeuerAuftragSpeichern: " + auftrag.AuftragsnummerIntern);

                using var frmp = new frmProgress();
                frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_AuftragVerarbeiten;

                log.Verbose("AuftragskoordinatenLadenAsync");
                // The existing coordinate is kept when valid. Otherwise it is replaced by GPS or
                // geocoding, or by null when both fail.
                auftrag.Koordinate = await AuftragskoordinatenLadenAsync(auftrag);

                //Auftrag in die Auftragsliste einfügen bzw. prüfen ob TIM-Daten vorhanden sind
                bool Neu = true;
                // Every matching list entry is replaced and its time sheet is moved onto the new
                // order. Without a break, the last match's time sheet wins if several entries
                // share the number.
                for (int i = 0; i <= DATEN.alleAufträge.Count - 1; i++)
                {
                    if (DATEN.alleAufträge[i].AuftragsnummerIntern == auftrag.AuftragsnummerIntern)
                    {
                        auftrag.TIM_Stundenzettel = DATEN.alleAufträge[i].TIM_Stundenzettel;    //TIM nicht überschreiben
                        DATEN.alleAufträge[i] = auftrag;
                        Neu = false;
                    }
                }
                if (Neu)
                    DATEN.alleAufträge.Add(auftrag);

                // Saving follows the merge, so the stored order carries the time sheet taken from
                // the list.
                await auftrag.SpeichernAsync();

                //Stechuhr prüfen; wenn der Auftrag nicht läuft; starten und den Eintrag markieren
                var st = Klassen.Stechuhr.Stechuhr.Instanz.AuftragStartenOderStoppen(auftrag);

                // The Stechuhr entry is started or stopped before this point. Only when the order
                // is not opened directly does that entry become the current one in
                // DORRENIXStechuhrmanager.
                if (!direktÖffnen)
                {
                    DORRENIXStechuhrmanager.AktuellerStechuhrEintrag = st;
                }

                // Only in this branch is the Stechuhr saved here, after clearing MitZeiterfassung
                // on the entry just toggled.
                if (!MitZeiterfassung)
                {
                    st.MitZeiterfassung = false;
                    Klassen.Stechuhr.Stechuhr.Instanz.Speichern();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any failure while merging, saving or toggling is logged, the user is asked to
                // retry, and false is returned.
                log.ForContext<KonstantenUndFunktionen>().Error(ex, "NeuerAuftragsSpeichern");
                await Application.Current.MainPage.DisplayAlert("", Konstanten.Texte.Dialoge_Nachricht_FehlerBeimSpeichernErneutVersuchen, Konstanten.Texte.Dialoge_OK);
            }
            return false;
        }

        /// <summary>
        /// Returns the existing valid coordinate unchanged. Otherwise it tries the best-accuracy
        /// GPS fix and, when that fails, geocodes master data fields 0 and 1 joined by a space. For
        /// example, "A" and "B" become the query "A B". It returns null for a null order, when both
        /// sources fail, or on any exception.
        /// </summary>
        public static async Task<Koordinate> AuftragskoordinatenLadenAsync(DORRENIX_Auftrag Auftrag)
        {
            try
            {
                if (Auftrag == null)
                {
                    return null;
                }
                if (Auftrag.Koordinate == null || !Auftrag.Koordinate.istOKUndKoordinateVorhanden())
                {
                    log.Information("Koordinaten über GPS Nachladen");
                    log.Information("GetBestGPSLocation");
                    GsPosition result = await IXRITRA.XF.Funktionen.Geolocation.GPS.TryGetBestGPSLocation(GeolocationAccuracy.Best);
                    if (result == null) //wenn keine GPS-Location vorhanden ist, nehme die Auftragslage
                    {
                        // A blank first field or a single "-" counts as no address, so geocoding
                        // is skipped.
                        if (!string.IsNullOrWhiteSpace(Auftrag.Stammdatenfelder[0].Wert) && Auftrag.Stammdatenfelder[0].Wert != "-")
                        {
                            log.Information("GetLocationsAsync");
                            var r = await Geocoding.GetLocationsAsync(Auftrag.Stammdatenfelder[0].Wert + " " + Auftrag.Stammdatenfelder[1].Wert);
                            if (r != null)
                            {
                                result = new GsPosition(r.FirstOrDefault());
                            }
                        }
                    }
                    if (result!=null)
                    {
                        // The beep marks newly obtained coordinates only; an existing valid
                        // coordinate returns silently above.
                        Beep();
                        log.Information("Neue Koordinaten erhalten   Latitude: " + result.Latitude.ToString() + ";Longitude:" + result.Longitude.ToString());
                        // The result is built in the geographic system as (Latitude, Longitude),
                        // the order that the map helpers read back as X and Y.
                        return new Koordinate(Koordinate.KoordSystem.Geogr, result.Latitude, result.Longitude);
                    }
                    return null;
                }
                return Auftrag.Koordinate;
            }
            catch (Exception ex)
            {
                log.Information(ex.ToString());
                log.Error(ex, "AuftragskoordinatenLaden");
            }
            return null;
        }

        public static void ShowToast(string body)
        {
            // Passes the text to the IXRITRA toast helper unchanged.
            IXRITRA.XF.Funktionen.Anwendung.Toast(body);
        }

        /// <summary>
        /// The tracker starts only when the setting is on and Programmparameter, its Lizenz and a
        /// non-blank LizenzID all exist; otherwise nothing happens and no message is shown.
        /// </summary>
        public static void GPSTrackerStarten()
        {
            log.Debug($"GPSTrackerStarten({JallaTia.Klassen.Einstellungen.GPSTrackerVerwenden})");
            if (JallaTia.Klassen.Einstellungen.GPSTrackerVerwenden)
            {
                if (DATEN.Programmparameter != null)
                {
                    if (DATEN.Programmparameter.Lizenz != null)
                    {
                        if (!string.IsNullOrWhiteSpace(DATEN.Programmparameter.Lizenz.LizenzID))
                        {
                            DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>().GPSTrackerStarten();
                        }
                    }
                }
            }
        }

        public static void GPSTrackerStoppen()
        {
            // Stops the tracker through the platform service without checking the setting or
            // license.
            DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>().GPSTrackerStoppen();
        }

        /// <summary>
        /// Returns true only when a server address is set and the settings fetch returns an object.
        /// DATEN.Programmparameter must be non-null on entry because it is read before any check.
        /// </summary>
        public static async Task<bool> ProgrammparameterAktualisierenAsync()
        {
            bool Rückgabe = false;
            log.Information("ProgrammparameterAktualisieren->GetJallaTiaServerAdresse()");
            string JallaTiaServer = DATEN.Programmparameter.JallaTiaServer;
            if (!string.IsNullOrWhiteSpace(JallaTiaServer))
            {
                using var frmp = new frmProgress();
                frmp.Titel = Konstanten.Texte.Dialoge_Fortschritt_Datenaustausch;
                // A missing token is sent as an empty string rather than null.
                string UserToken = DATEN.Programmparameter.GeorgOnlineUserToken ?? string.Empty;
                //Abgleich mit Onlineeinstellungen
                log.Information("ProgrammparameterAktualisieren->GetDORRENIXEinstellungen()");
                var Einstellung = await GeorgRsServerVerbindung.GetDORRENIXEinstellungen(JallaTiaServer, UserToken);
                if (Einstellung != null)
                {
                    // The token and user names exist only locally, so they are copied onto the
                    // fetched settings before those replace DATEN.Programmparameter and are saved.
                    Einstellung.GeorgOnlineUserToken = DATEN.Programmparameter.GeorgOnlineUserToken;
                    Einstellung.GeorgBenutzername = DATEN.Programmparameter.GeorgBenutzername;
                    Einstellung.GeorgEchtername = DATEN.Programmparameter.GeorgEchtername;
                    DATEN.Programmparameter = Einstellung;
                    log.Information("ProgrammparameterAktualisieren->Programmparameter.Speichern()");
                    DATEN.Programmparameter.Speichern();
                    try
                    {
                        log.Information("Online-Einstellungen aktualisieren");
                        // A failure here is only logged and does not change the result, because
                        // the settings are already saved.
                        await JallaTia.Klassen.DORRENIX_OnlineEinstellungen.UpdateAsync();
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                    }
                    
                    // Restarting the tracker after the update lets a newly received license take
                    // effect.
                    GPSTrackerStarten();
                    Rückgabe = true;
                }
            }
            return Rückgabe;
        }
    }
}
