/*
 * Opens a camera scanner for QR and PDF417 codes and acts on the scanned text by its first line.
 * The two public scans both go through DoScan, which yields null when nothing was read.
 * ScanGeorgEinstellungen accepts only settings codes: it fetches parameters, stores them in
 * Konstanten.Einstellung, saves them and mirrors them into DATEN.Programmparameter.
 * ScanGEORGAuftrag also accepts order codes and point lists, and settings codes that may carry an
 * order. It collects the outcome in a QrCodeScanResult, and any order found is then reloaded
 * through AuftragNachladenAsync behind a progress form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung;
using JallaTia.Klassen;
using JallaTia.Klassen.QRCode;
using IXRITRA.XF.Forms.Progress;
using Serilog;
using Serilog.Events;
using Serilog.Formatting.Display;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Mobile;

namespace JallaTia.Klassen
{
    class QrCodeScanner
    {
        /// <summary>
        /// Shared by every instance; entries carry QrCodeScanner as their source context.
        /// </summary>
        static readonly ILogger log = Serilog.Log.ForContext<QrCodeScanner>();

        public QrCodeScanner()
        {
        }
        /// <summary>
        /// Builds a fresh scanner for each scan, with its torch switched on and the given texts
        /// shown above and below the camera view.
        /// </summary>
        private MobileBarcodeScanner GetMobileBarcodeScanner(string TopText, string BottomText)
        {
            MobileBarcodeScanner scanner = new MobileBarcodeScanner();
            scanner.Torch(true);
            scanner.FlashButtonText = "Blitz";
            // Repeats the torch call when the first one has not taken effect, so the light is on
            // before scanning starts.
            if (!scanner.IsTorchOn)
            {
                scanner.Torch(true);
            }

            scanner.TopText = TopText;
            scanner.BottomText = BottomText;
            return scanner;
        }
        /// <summary>
        /// Restricts decoding to QR and PDF417; a code of any other symbology in view is not
        /// reported.
        /// </summary>
        private MobileBarcodeScanningOptions GetMobileBarcodeScanningOptions()
        {
            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>
                {
                    ZXing.BarcodeFormat.QR_CODE,
                    ZXing.BarcodeFormat.PDF_417
                }
            };
            return options;
        }

        /// <summary>
        /// Shared by both public scans; a null result here means "nothing scanned", and both
        /// callers then skip all parsing.
        /// </summary>
        private async Task<ZXing.Result> DoScan(string TextBeschreibung, string BottomText)
        {
            // When Anwendung.IstVirtuell() reports true, no scanner is opened and null comes back
            // at once.
            if (IXRITRA.XF.Funktionen.Anwendung.IstVirtuell())
            {
                return null;
            }

                ZXing.Result gtgcode = await GetMobileBarcodeScanner(TextBeschreibung, BottomText).Scan(GetMobileBarcodeScanningOptions());
                // The beep and the 500 ms vibration only confirm a real read, not a cancelled
                // scan.
                if (gtgcode != null)
                {
                    KonstantenUndFunktionen.Beep();
                    Vibration.Vibrate(500);
                }
                return gtgcode;
        }
        /// <summary>
        ///     Wertet den QrCode aus und hinterlegt die Parameter im settings als lokale Einstellung </summary>
        public async Task<DORRENIX_Programmparameter> ScanGeorgEinstellungen()
        {
            
            QrCodeScanResult<JallaTia_Qr_Code_Einstellungen> ret = new QrCodeScanResult<JallaTia_Qr_Code_Einstellungen>();
            ZXing.Result gtgcode = await DoScan(Konstanten.Texte.Einstellungen_EinstellungsbarcodeScannen, "");
            if (gtgcode != null)
            {
                ret.Abbruch = false;
                // Lines are split on '\n' only and are not trimmed here, so the header must be
                // exactly "GTGE" apart from letter case.
                string[] lines = gtgcode.Text.Split('\n');
                // A one-line code ends here without any dialog and the method returns null.
                if (lines.Count() > 1)
                {
                    // ToUpper makes the header check case-insensitive; any other header gets the
                    // "no valid setup code" alert.
                    if (lines.First().ToUpper() == "GTGE")
                    {
                        KonstantenUndFunktionen.ShowToast(Konstanten.Texte.Toast_EinstellungsQRCodeGefunden);
                        JallaTia_Qr_Code_Einstellungen DORRENIXEinstellungen = new JallaTia_Qr_Code_Einstellungen(lines);
                        try
                        {
                            // A null result means the server sent no data; the alert names the
                            // return address so the user can see which URL was tried.
                            var x = await DORRENIXEinstellungen.GetDORRENIXParameter();
                            if (x == null)
                            {
                                await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_EinrichtungFehlgeschlagen, Konstanten.Texte.Dialoge_Nachricht_KeineDatenErhalten + "\n\nURL: " + DORRENIXEinstellungen.GEORGRücktransportAdresse, Konstanten.Texte.Dialoge_OK);
                                return null;
                            }
                            // The new parameters become the global settings, are saved, are
                            // mirrored into DATEN.Programmparameter, and only then is the shell
                            // refreshed from them.
                            Konstanten.Einstellung = x;
                            Konstanten.Einstellung.Speichern();
                            DATEN.Programmparameter = Konstanten.Einstellung;
                            ((AppShell)Shell.Current).UpdateEinstellungen();
                            return x;
                        }
                        catch (Exception e) 
                        {
                            // An exception from fetching or storing is only logged; control falls
                            // through to the final return null with no dialog.
                            log.Error(e, MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_GEORG, Konstanten.Texte.Dialoge_Nachricht_KeinGültigerEinrichtungsQRCode, Konstanten.Texte.Dialoge_OK);
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// Returns null when a settings code fails to load or sets up the device for the first
        /// time; otherwise returns a result in which Abbruch is false once anything was scanned,
        /// and Result or Result2 hold what was parsed.
        /// </summary>
        public async Task<QrCodeScanResult<DORRENIX_Auftrag>> ScanGEORGAuftrag()
        {

            QrCodeScanResult<DORRENIX_Auftrag> ret = new QrCodeScanResult<DORRENIX_Auftrag>();
            ZXing.Result gtgcode = await DoScan(Konstanten.Texte.Einstellungen_AuftragsbarcodeScannen, "");
            if (gtgcode != null)
            {
                ret.Abbruch = false;
                // Lines are trimmed so "\r\n" line endings and stray spaces still match the "DORRENIX",
                // "GTGE" and "GEOPKTLST" headers and the exact checks on lines 1, 6 and 8.
                string[] lines = gtgcode.Text.Split('\n').Select(x => x.Trim()).ToArray();
                // A scan with a single line returns the result with Abbruch false and both Result
                // and Result2 empty.
                if (lines.Count() > 1)
                {
                    if (lines.First().ToUpper() == "DORRENIX")
                    {
                        KonstantenUndFunktionen.ShowToast(Konstanten.Texte.Toast_AuftragsQRCodeGefunden);
                        log.Information(Konstanten.Texte.Toast_AuftragsQRCodeGefunden);
                        // The whole line array, header included, is handed to the parser.
                        DORRENIX_Auftrag auftrag = JallaTia_Qr_Code_Auftrag.FromQrCodeData(lines);
                        ret.Result= auftrag;
                    }
                    else if (lines.First().ToUpper() == "GTGE")
                    {
                        KonstantenUndFunktionen.ShowToast(Konstanten.Texte.Toast_EinstellungsQRCodeGefunden);
                        log.Information(Konstanten.Texte.Toast_EinstellungsQRCodeGefunden);
                        JallaTia_Qr_Code_Einstellungen DORRENIXEinstellungen = new JallaTia_Qr_Code_Einstellungen(lines);
                        // Must be read before the assignment below; a failed fetch keeps the
                        // current settings.
                        bool ErstEinrichtung = (Konstanten.Einstellung == null);
                        // Unlike the settings-only scan, this call has no try/catch, so an
                        // exception reaches the caller.
                        var x = await DORRENIXEinstellungen.GetDORRENIXParameter();
                        if (x == null)
                        {
                            // Both branches log and alert the same failure; off WiFi, the alert
                            // also carries the hint to connect to WLAN.
                            if (!KonstantenUndFunktionen.ImWifi())
                            {
                                log.Information(Konstanten.Texte.Dialoge_Titel_EinrichtungFehlgeschlagen, Konstanten.Texte.Dialoge_Nachricht_KeineDatenErhalten + "\n\nURL: " + DORRENIXEinstellungen.GEORGRücktransportAdresse);
                                await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_EinrichtungFehlgeschlagen, Konstanten.Texte.Dialoge_Nachricht_KeineDatenErhalten + "\n\n" + Konstanten.Texte.Dialoge_Nachricht_MitWLanVerbunden + "\n\nURL: " + DORRENIXEinstellungen.GEORGRücktransportAdresse, Konstanten.Texte.Dialoge_OK);
                            }
                            else
                            {
                                log.Information(Konstanten.Texte.Dialoge_Titel_EinrichtungFehlgeschlagen, Konstanten.Texte.Dialoge_Nachricht_KeineDatenErhalten + "\n\nURL: " + DORRENIXEinstellungen.GEORGRücktransportAdresse);
                                await Application.Current.MainPage.DisplayAlert(Konstanten.Texte.Dialoge_Titel_EinrichtungFehlgeschlagen, Konstanten.Texte.Dialoge_Nachricht_KeineDatenErhalten + "\n\nURL: " + DORRENIXEinstellungen.GEORGRücktransportAdresse, "OK");
                            }
                            return null;
                        }
                        // Only Konstanten.Einstellung is replaced and saved here;
                        // DATEN.Programmparameter and the shell are not touched in this path.
                        Konstanten.Einstellung = x;
                        Konstanten.Einstellung.Speichern();

                        // On first setup the method returns null rather than ret, so any order
                        // embedded in the code is neither parsed nor loaded.
                        if (ErstEinrichtung)
                        {
                            return null;
                        }

                        // A settings code may carry an order after its own lines: when line 6 is
                        // "DORRENIX", lines 6 onward form a complete order code and are parsed as one.
                        if (lines.Count() > 6 && lines[6] == "DORRENIX")
                        {
                            List<string> Authqrcode = new List<string>();
                            // For a 10-line code, indices 6 to 9 are copied, giving a four-line
                            // order code that starts with its own "DORRENIX" header.
                            for (int z = 6; z < lines.Count(); z++)
                            {
                                Authqrcode.Add(lines[z]);
                            }

                            DORRENIX_Auftrag auftragsAuth = JallaTia_Qr_Code_Auftrag.FromQrCodeData(Authqrcode.ToArray());
                            ret.Result = auftragsAuth;
                        }

                        // Format version "2" puts the embedded order at line 8 instead; without
                        // either, the order falls back to the initialisation order from the settings.
                        if (lines[1] == "2" && lines.Count() > 8 && lines[8] == "DORRENIX")
                        {
                            List<string> Authqrcode = new List<string>();
                            for (int z = 8; z < lines.Count(); z++)
                            {
                                Authqrcode.Add(lines[z]);
                            }
                            DORRENIX_Auftrag auftragsAuth = JallaTia_Qr_Code_Auftrag.FromQrCodeData(Authqrcode.ToArray());
                            ret.Result = auftragsAuth;
                        }
                        else if (ret.Result == null)
                        {
                            // Used only when neither embedded order was parsed; only the internal
                            // order number is set, and the reload below fills in the rest.
                            DORRENIX_Auftrag auftragsAuth = new DORRENIX_Auftrag();
                            auftragsAuth.AuftragsnummerIntern = DORRENIXEinstellungen.InitialisierungsAuftrag;
                            ret.Result = auftragsAuth;
                        }
                    }
                    else if (lines.First().ToUpper() == "GEOPKTLST")
                    {
                        KonstantenUndFunktionen.ShowToast(Konstanten.Texte.Toast_GEO8PunktlisteGefunden);
                        log.Information(Konstanten.Texte.Toast_GEO8PunktlisteGefunden);
                        // The parser may return null; the count is logged only for a real list.
                        GEO8PktListe PktListe = GEO8PktListe.FromQrCodeData(lines);
                        if (PktListe != null)
                        {
                            log.Information(PktListe.Punkte.Count.ToString() + " Punkte im QrCode");
                        }
                        // The assignment clears Abbruch even when the list is null, so callers
                        // cannot read Abbruch as "a list was found".
                        ret.Result2 = PktListe;
                    }
                }
            }

            // Only an order triggers the reload; a point-list result is returned as scanned.
            if (ret != null && ret.Result != null)
            {
                // The progress form is handed to the reload and disposed by the using block as
                // soon as the reload finishes.
                using (frmProgress frmp = new frmProgress())
                {
                    var a = await KonstantenUndFunktionen.AuftragNachladenAsync(ret.Result, frmp);
                    // When the reload returns null, the order parsed from the code is kept.
                    if (a != null)
                    {
                        ret.Result = a;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Abbruch starts as true, and any assignment to Result or Result2, even a null one, sets
        /// it to false. It therefore stays true only when no scan came back.
        /// </summary>
        public class QrCodeScanResult<t>
        {
            private t _Result;
            public t Result
            {
                get => _Result;
                set
                {
                    Abbruch = false;
                    _Result = value;
                }
            }
            private object _result2;
            public object Result2
            {
                get => _result2;
                set
                {
                    Abbruch = false;
                    _result2 = value;
                }
            }

            /// <summary>
            /// The default true marks a result that nothing has been written to yet.
            /// </summary>
            public bool Abbruch { get; set; } = true;

            public QrCodeScanResult()
            {
            }
        }
    }
}
