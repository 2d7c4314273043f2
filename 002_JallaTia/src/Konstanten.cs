/*
 * Holds the app-wide fixed values of the user interface in nested static classes: display texts,
 * image file names, colors, sizes and font sizes. It also exposes shared runtime objects: a second
 * name for DATEN.Programmparameter, a GEORG_Connect instance that is rebuilt when the server or
 * token in those parameters changes, one HttpClient, and a lazily created JoinableTaskFactory for
 * starting async work from UI events. Apart from these cached objects, the nested classes hold
 * only values set at type initialization.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;

using JallaTia.Data;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenrücktransport;

using Microsoft.VisualStudio.Threading;

using Xamarin.Forms;

namespace JallaTia
{
    /// <summary>
    /// Texte, Bilder, Farben und Größen der Oberfläche sowie die gemeinsamen Verbindungen
    /// (GEORG-Server, HTTP) und die Aufgabenfabrik der App.
    /// </summary>
    public static class Konstanten
    {
        /// <summary>
        /// Die Programmparameter. Derselbe Wert wie DATEN.Programmparameter unter zweitem Namen:
        /// Lesen und Schreiben gehen an DATEN.Programmparameter.
        /// </summary>
        public static DORRENIX_Programmparameter Einstellung
        {
            get => DATEN.Programmparameter;
            set => DATEN.Programmparameter = value;
        }

        /// <summary>
        /// _GeorgRS is the cached connection and _GeorgRSSchlüssel is the key it was built for.
        /// Within this class, only the GeorgRS getter writes them, and it always writes both
        /// together.
        /// </summary>
        private static GEORG_Connect _GeorgRS;
        private static string _GeorgRSSchlüssel;

        /// <summary>
        /// Verbindung zum GEORG-Server aus den Programmparametern (GEORG_Connect.Connect). Sie wird
        /// neu aufgebaut, sobald sich Serveradresse oder Token geändert haben; null, solange die
        /// Parameter fehlen.
        /// </summary>
        public static GEORG_Connect GeorgRS
        {
            get
            {
                var parameter = DATEN.Programmparameter;
                // The key joins JallaTiaServer and GeorgOnlineUserToken with a line break, so a
                // change to either gives a different string. Example: server "a" and token "b"
                // give "a\nb", and after the token becomes "c" the key is "a\nc", so the next read
                // builds a new connection. Missing parameters give a null key.
                string schlüssel = parameter == null ? null : parameter.JallaTiaServer + "\n" + parameter.GeorgOnlineUserToken;
                // A connection is built on the first read, even when the key is null. After that,
                // one is built only when the key differs from the stored one. An unchanged key
                // returns the same instance.
                if (_GeorgRS == null || schlüssel != _GeorgRSSchlüssel)
                {
                    // Each rebuild passes a new HttpClientHandler to GEORG_Connect.Connect and
                    // then replaces the stored instance.
                    _GeorgRS = GEORG_Connect.Connect(new System.Net.Http.HttpClientHandler());
                    _GeorgRSSchlüssel = schlüssel;
                }
                return _GeorgRS;
            }
        }

        /// <summary>
        /// Ein HttpClient für die ganze App (Downloads, Routenplaner).
        /// </summary>
        public static HttpClient HttpClient { get; } = new HttpClient();

        /// <summary>
        /// Filled on the first read of JoinableTaskFactory and reused after that.
        /// </summary>
        private static JoinableTaskFactory _JoinableTaskFactory;

        /// <summary>
        /// Startet Aufgaben aus Ereignissen der Oberfläche. Der Kontext wird beim ersten Zugriff
        /// angelegt; App tut das beim Start auf dem Hauptthread.
        /// </summary>
        public static JoinableTaskFactory JoinableTaskFactory
        {
            get
            {
                // new JoinableTaskContext() treats the calling thread and its
                // SynchronizationContext as the main thread. The thread of the first access
                // therefore decides where work that switches to the main thread runs, so that
                // access has to happen on the UI thread.
                if (_JoinableTaskFactory == null)
                    _JoinableTaskFactory = new JoinableTaskContext().Factory;
                return _JoinableTaskFactory;
            }
        }

        /// <summary>
        /// All user-visible texts. Because they are const, the compiler copies each value into
        /// every place that uses it, so code in another assembly keeps the old text until it is
        /// rebuilt. Texts containing {0} or {1} are composite format templates, and the caller
        /// supplies the values, for example with string.Format.
        /// </summary>
        public static class Texte
        {
            // Dialoge: Schaltflächen
            public const string Dialoge_OK = "OK";
            public const string Dialoge_Ja = "Ja";
            public const string Dialoge_Nein = "Nein";
            public const string Dialoge_Abbruch = "Abbrechen";
            public const string Dialoge_AuftragSpeichern = "Auftrag speichern";
            public const string Dialoge_AuftragStarten = "Auftrag starten";
            public const string Dialoge_Exportieren = "Exportieren";

            // Dialoge: Titel
            public const string Dialoge_Titel_GEORG = "GEORG";
            public const string Dialoge_Titel_GEORGUpdate = "GEORG aktualisiert";
            public const string Dialoge_Titel_Alle_Aufträge_Ändern = "Alle Einträge dieses Auftrags ändern?";
            public const string Dialoge_Titel_Bitte_Warten = "Bitte warten ...";
            public const string Dialoge_Titel_EingabePrüfen = "Eingabe prüfen";
            public const string Dialoge_Titel_EinrichtungFehlgeschlagen = "Einrichtung fehlgeschlagen";
            public const string Dialoge_Titel_Ergebnis = "Ergebnis";
            public const string Dialoge_Titel_KeinWLAN = "Kein WLAN";
            public const string Dialoge_Titel_Löschen = "Löschen";
            public const string Dialoge_Titel_PseudonummerAuwählen = "Pseudonummer auswählen";
            public const string Dialoge_Titel_UnbehandelterFehler = "Unbehandelter Fehler";
            public const string Dialoge_Titel_VerbindeMitGEORG = "Verbinde mit GEORG ...";

            // Dialoge: Fortschritt
            public const string Dialoge_Fortschritt_AuftragNachladen = "Auftrag wird nachgeladen ...";
            public const string Dialoge_Fortschritt_AuftragVerarbeiten = "Auftrag wird verarbeitet ...";
            public const string Dialoge_Fortschritt_AuftragslisteLaden = "Auftragsliste wird geladen ...";
            public const string Dialoge_Fortschritt_BüroAnfrage = "Anfrage an das Büro ...";
            public const string Dialoge_Fortschritt_DateiLaden = "Datei wird geladen ...";
            public const string Dialoge_Fortschritt_Datenaustausch = "Datenaustausch mit GEORG ...";
            public const string Dialoge_Fortschritt_DiagnoseSenden = "Diagnosedaten werden gesendet ...";
            public const string Dialoge_Fortschritt_Export = "Export läuft ...";
            public const string Dialoge_Fortschritt_ExportErfolgreichGerätAufräumen = "Export erfolgreich, Gerät wird aufgeräumt ...";
            public const string Dialoge_Fortschritt_KilometerBerechnen = "Kilometer werden berechnet ...";
            public const string Dialoge_Fortschritt_RechtePrüfen = "Rechte werden geprüft ...";
            public const string Dialoge_Fortschritt_Suchmeldung = "Suche läuft ...";
            public const string Dialoge_Fortschritt_WartenEinrichtung = "Einrichtung wird gesucht ...";
            public const string Dialoge_Fortschritt_WartenLadeAuftrag = "Auftrag wird geladen ...";
            public const string Dialoge_Fortschritt_WartenVerbinde = "Verbindung wird aufgebaut ...";
            public const string Dialoge_Fortschritt_ÜberprüfeAufträge = "Aufträge werden überprüft ...";

            // Dialoge: Nachrichten
            public const string Dialoge_Nachricht_AppNichtAutentifiziert = "Die App ist am GEORG-Server nicht angemeldet. Bitte scannen Sie den Einrichtungs-QR-Code erneut.";
            public const string Dialoge_Nachricht_AufNREingeben = "Bitte geben Sie eine Auftragsnummer ein.";
            public const string Dialoge_Nachricht_AufNrPrüfen = "Bitte prüfen Sie die Auftragsnummer.";
            public const string Dialoge_Nachricht_AuftragAnlegenNichtMöglich = "Der Auftrag kann nicht angelegt werden.";
            public const string Dialoge_Nachricht_AuftragExportiert = "Der Auftrag wurde exportiert.";
            /// <summary>
            /// {0} takes the order that would be deleted.
            /// </summary>
            public const string Dialoge_Nachricht_AuftragLöschen = "Soll der Auftrag {0} gelöscht werden?";
            public const string Dialoge_Nachricht_AuftragOhneLageOderKoordinate = "Der Auftrag hat weder eine Lage noch eine Koordinate.";
            public const string Dialoge_Nachricht_AuftragsartEingeben = "Bitte geben Sie eine Auftragsart ein.";
            /// <summary>
            /// Like AufträgeOhneEndzeiten, AufträgeOhneZeitenX and AufträgeStopÄlterAlsEndeX, this
            /// text ends in \n{0}, so the list of orders the caller inserts starts on its own line
            /// below the sentence.
            /// </summary>
            public const string Dialoge_Nachricht_AufträgeEndeVorStartX = "Bei folgenden Aufträgen liegt das Ende vor dem Start:\n{0}";
            public const string Dialoge_Nachricht_AufträgeKonntenNichtExportiertWerden = "Die Aufträge konnten nicht exportiert werden.";
            public const string Dialoge_Nachricht_AufträgeOhneEndzeiten = "Folgende Aufträge haben keine Endzeit:\n{0}";
            public const string Dialoge_Nachricht_AufträgeOhneZeitenX = "Folgende Aufträge haben keine Zeiten:\n{0}";
            public const string Dialoge_Nachricht_AufträgeStopÄlterAlsEndeX = "Bei folgenden Aufträgen liegt der Stopp nach dem Tagesende:\n{0}";
            public const string Dialoge_Nachricht_DiagnosedatenVersendet = "Die Diagnosedaten wurden versendet.";
            public const string Dialoge_Nachricht_EinrichtungKeinWLAN = "Für die Einrichtung verbinden Sie sich bitte mit dem WLAN im Büro.";
            /// <summary>
            /// EinrichtungsQRCodeScannen and EinrichtungsQRCodeSchannen are separate constants with
            /// different wording, and the second one adds the purpose of the scan. Changing one
            /// leaves the other as it is.
            /// </summary>
            public const string Dialoge_Nachricht_EinrichtungsQRCodeScannen = "Bitte scannen Sie den Einrichtungs-QR-Code Ihres GEORG.";
            public const string Dialoge_Nachricht_EinrichtungsQRCodeSchannen = "Bitte scannen Sie den Einrichtungs-QR-Code Ihres GEORG, um die App einzurichten.";
            public const string Dialoge_Nachricht_EintragEntfernen = "Soll der Eintrag entfernt werden?";
            public const string Dialoge_Nachricht_EndeVorStart = "Das Tagesende liegt vor dem Tagesstart.";
            public const string Dialoge_Nachricht_ErstMitarbeiterWählen = "Bitte wählen Sie zuerst einen Mitarbeiter.";
            /// <summary>
            /// {0} takes the description of the error, shown on a new line.
            /// </summary>
            public const string Dialoge_Nachricht_ExportFehler = "Beim Export ist ein Fehler aufgetreten:\n{0}";
            public const string Dialoge_Nachricht_FehlerBeimSpeichernErneutVersuchen = "Fehler beim Speichern. Bitte versuchen Sie es erneut.";
            public const string Dialoge_Nachricht_FilterWirdAusgeführt = "Filter wird ausgeführt ...";
            /// <summary>
            /// {0} is the total and {1} the distributed kilometres, in that order. Passing the
            /// arguments the other way round swaps the two numbers in the message.
            /// </summary>
            public const string Dialoge_Nachricht_KMNichtVerteilt = "Es wurden nicht alle Kilometer verteilt (gesamt {0} km, verteilt {1} km).";
            public const string Dialoge_Nachricht_KMPrüfen = "Bitte prüfen Sie die Kilometer.";
            public const string Dialoge_Nachricht_KeinAuftragVorhanden = "Es ist kein Auftrag vorhanden.";
            public const string Dialoge_Nachricht_KeinAuftragZuSuchbegriff = "Zum Suchbegriff wurde kein Auftrag gefunden.";
            public const string Dialoge_Nachricht_KeinFotoInPseudoauftrag = "In einem Pseudoauftrag können keine Fotos aufgenommen werden.";
            public const string Dialoge_Nachricht_KeinGültigerAuftragsQRCode = "Das ist kein gültiger Auftrags-QR-Code.";
            public const string Dialoge_Nachricht_KeinGültigerEinrichtungsQRCode = "Das ist kein gültiger Einrichtungs-QR-Code.";
            public const string Dialoge_Nachricht_KeinMateriaInPseudoauftrag = "In einem Pseudoauftrag kann kein Material erfasst werden.";
            public const string Dialoge_Nachricht_KeinSuchbegriff = "Bitte geben Sie einen Suchbegriff ein.";
            public const string Dialoge_Nachricht_KeineAufträge = "Es sind keine Aufträge vorhanden.";
            public const string Dialoge_Nachricht_KeineAufträgeGefunden = "Es wurden keine Aufträge gefunden.";
            public const string Dialoge_Nachricht_KeineDatenErhalten = "Vom GEORG-Server wurden keine Daten erhalten.";
            public const string Dialoge_Nachricht_KeineKoordinaten = "Für den Auftrag sind keine Koordinaten vorhanden.";
            public const string Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersion = "Keine Verbindung zum GEORG-Server. Bitte prüfen Sie das Netzwerk und die Version des GEORG-Servers.";
            public const string Dialoge_Nachricht_KeineServerVerbindungNetzwerkUndVersionFahrtenbuch = "Keine Verbindung zum GEORG-Server. Bitte prüfen Sie das Netzwerk und ob Ihr GEORG-Server das Fahrtenbuch unterstützt.";
            public const string Dialoge_Nachricht_KeineTagesEndzeit = "Es ist keine Tagesendzeit vorhanden.";
            public const string Dialoge_Nachricht_KeineTagesStartzeit = "Es ist keine Tagesstartzeit vorhanden.";
            /// <summary>
            /// {0} takes the order whose coordinates are being loaded.
            /// </summary>
            public const string Dialoge_Nachricht_LadeAuftragXKoordinaten = "Lade Koordinaten für Auftrag {0} ...";
            public const string Dialoge_Nachricht_Material_X_Entfernen = "Soll das Material {0} entfernt werden?";
            public const string Dialoge_Nachricht_MitWLanVerbunden = "Sie sind mit dem WLAN verbunden.";
            public const string Dialoge_Nachricht_NichtImInternet = "Sie sind nicht mit dem Internet verbunden.";
            public const string Dialoge_Nachricht_OKMZugangDefinieren = "Bitte richten Sie in Ihrem GEORG den Zugang zum Kunden-Online-Modul ein, um diesen QR-Code einlesen zu können.";
            public const string Dialoge_Nachricht_QRCodeNeuScannenFürExport = "Bitte scannen Sie den Einrichtungs-QR-Code erneut, bevor Sie exportieren.";
            public const string Dialoge_Nachricht_RSUpdatenFürExport = "Bitte aktualisieren Sie Ihren GEORG-Server, bevor Sie exportieren.";
            public const string Dialoge_Nachricht_ServerNichtErreichbar = "Der GEORG-Server ist nicht erreichbar.";
            public const string Dialoge_Nachricht_TätigkeitEingeben = "Bitte geben Sie eine Tätigkeit ein.";
            public const string Dialoge_Nachricht_WLANAktivierenEmpfelung = "Sie sind nicht mit einem WLAN verbunden. Für den Export empfehlen wir, das WLAN zu aktivieren.";
            /// <summary>
            /// {0} takes the number of exported orders.
            /// </summary>
            public const string Dialoge_Nachricht_XAufträgeExportiert = "{0} Aufträge wurden exportiert.";

            /// <summary>
            /// Meldung zu Auftragsnummern, die der Server nicht kennt oder die dort schon erledigt sind.
            /// </summary>
            public static string Dialoge_Nachricht_AuftragsnummernPrüfen(string[] NichtGefunden, string[] Erledigt)
            {
                // Each list gets its own line only if it is non-null and has at least one entry,
                // and its entries are joined with ", ". Example: NichtGefunden {"7", "9"} and
                // Erledigt null give a single line ending in ": 7, 9". If both arrays are null or
                // empty, the result is the empty string.
                StringBuilder sb = new StringBuilder();
                if (NichtGefunden != null && NichtGefunden.Any())
                    sb.AppendLine("Folgende Aufträge sind im GEORG nicht vorhanden: " + string.Join(", ", NichtGefunden));
                if (Erledigt != null && Erledigt.Any())
                    sb.AppendLine("Folgende Aufträge sind im GEORG bereits erledigt: " + string.Join(", ", Erledigt));
                // AppendLine adds Environment.NewLine after each line, so a non-empty result
                // always ends with a line break.
                return sb.ToString();
            }

            // Beschriftungen
            public const string Beschriftung_Aktion = "Aktion";
            public const string Beschriftung_ArbeitszeitAls = "Arbeitszeit als";
            public const string Beschriftung_Auftragsart = "Auftragsart";
            public const string Beschriftung_Auftragsnummer = "Auftragsnummer";
            public const string Beschriftung_Beginn = "Beginn";
            public const string Beschriftung_Bemerkung = "Bemerkung";
            public const string Beschriftung_Bezeichnung = "Bezeichnung";
            public const string Beschriftung_Datenkarussell = "Datenkarussell";
            public const string Beschriftung_Dauer = "Dauer";
            public const string Beschriftung_Eingabe = "Eingabe";
            public const string Beschriftung_EmailText = "E-Mail";
            public const string Beschriftung_Ende = "Ende";
            public const string Beschriftung_Entfernung = "Entfernung";
            public const string Beschriftung_ExportStarten = "Export starten";
            public const string Beschriftung_ExportWeiter = "Weiter";
            public const string Beschriftung_FahrtenÜbertragung = "Fahrten übertragen";
            public const string Beschriftung_FahrzeitenBerechnenUndÜbertragen = "Fahrzeiten berechnen und übertragen";
            public const string Beschriftung_Fahrzeug = "Fahrzeug";
            public const string Beschriftung_Foto = "Foto";
            public const string Beschriftung_Fotos = "Fotos";
            public const string Beschriftung_FotosÜbertragen = "Fotos übertragen";
            public const string Beschriftung_Frei_Text = "Freitext";
            public const string Beschriftung_GEOWertRa = "GEOWert RA";
            public const string Beschriftung_GEOmobileLT = "GEOmobile LT";
            public const string Beschriftung_Gebäudewert = "Gebäudewert";
            public const string Beschriftung_Gruppenleiter = "Gruppenleiter";
            public const string Beschriftung_LageText = "Lage";
            public const string Beschriftung_Material = "Material";
            public const string Beschriftung_Menge = "Menge";
            public const string Beschriftung_Mitarbeiter = "Mitarbeiter";
            public const string Beschriftung_NurFotoKeineZeiten = "Nur Fotos, keine Zeiten";
            public const string Beschriftung_QrCode = "QR-Code";
            public const string Beschriftung_Start = "Start";
            public const string Beschriftung_Stop = "Stopp";
            public const string Beschriftung_Summe = "Summe";
            public const string Beschriftung_TelefonText = "Telefon";
            public const string Beschriftung_Text = "Text";
            public const string Beschriftung_Tätigkeit = "Tätigkeit";
            public const string Beschriftung_Uhrzeiten = "Uhrzeiten";
            public const string Beschriftung_VerteilendeFahrzeit = "Zu verteilende Fahrzeit";
            public const string Beschriftung_VerteilendeStrecke = "Zu verteilende Strecke";
            public const string Beschriftung_Willkommen = "Willkommen bei JallaTia";
            public const string Beschriftung_Zeiten = "Zeiten";

            // Diagnose
            public const string Diagnosedaten_Betreff_Komplett = "JallaTia Diagnosedaten (komplett)";
            /// <summary>
            /// Two subject lines, one for each kind of diagnostic data. They match the "komplett"
            /// and "einfach" button texts among the settings texts.
            /// </summary>
            public const string Diagnosedaten_Betreff_Teilweise = "JallaTia Diagnosedaten (einfach)";

            // Einheiten
            public const string Einheit_KM = "km";
            public const string Einheit_MinutenKurz = "min";

            // Einstellungen
            public const string Einstellungen_AuftragsbarcodeScannen = "Auftrags-QR-Code scannen";
            public const string Einstellungen_EinstellungsbarcodeScannen = "Einrichtungs-QR-Code scannen";
            public const string Einstellungen_Benutzer = "Benutzer";
            public const string Einstellungen_Button_CacheLeeren = "Cache leeren";
            public const string Einstellungen_Button_DiagnosedatenEinfach = "Diagnosedaten senden (einfach)";
            public const string Einstellungen_Button_DiagnosedatenKomplett = "Diagnosedaten senden (komplett)";
            public const string Einstellungen_Button_ErneutVerbinden = "Einrichtungs-QR-Code erneut scannen";
            public const string Einstellungen_Button_Fotosverkleinern = "Fotos verkleinern";
            public const string Einstellungen_Button_NFC_TAG_ERSTELLEN = "NFC-Tag erstellen";
            public const string Einstellungen_Button_UpdateÜberprüfen = "Nach Updates suchen";
            public const string Einstellungen_Button_Verbindungtesten = "Verbindung testen";
            public const string Einstellungen_Cache_Erfolgreich_Geleert = "Der Cache wurde geleert.";
            public const string Einstellungen_Datenpfad = "Datenpfad";
            public const string Einstellungen_Debug_Informationen = "Debug-Informationen";
            public const string Einstellungen_Installationsquelle_IXRITRA = "Installationsquelle: IXRITRA";
            public const string Einstellungen_RustDesk_Starten = "Fernwartung starten";
            public const string Einstellungen_Section_Anmeldeinformationen = "Anmeldeinformationen";
            public const string Einstellungen_Section_Datenschutz = "Datenschutz";
            public const string Einstellungen_Section_FotoAufnahmen = "Fotoaufnahmen";
            public const string Einstellungen_Section_Support = "Support";
            public const string Einstellungen_ServerAdresse = "Serveradresse";
            public const string Einstellungen_TOKEN = "Token";
            public const string Einstellungen_Toggle_Fingerabdruck = "Fingerabdruck-Sperre";
            public const string Einstellungen_Toggle_GPSTracker = "GPS-Tracker";
            public const string Einstellungen_Version = "Version";

            public const string Fingerabdruck_bestätigen = "Bitte bestätigen Sie mit Ihrem Fingerabdruck.";
            public const string Keine_Angabe = "keine Angabe";
            public const string Keine_Auswahl = "keine Auswahl";

            // Kontextmenü
            public const string MenueItem_AufNrÄndern = "Auftragsnummer ändern";
            public const string MenueItem_AuftragLöschen = "Auftrag löschen";
            public const string MenueItem_EintragLöschen = "Eintrag löschen";

            // Suchleisten
            public const string SuchleistenPlatzhalter_Addressverwaltung = "Adresse suchen";
            /// <summary>
            /// The placeholder text names two kinds of input: an order number, or a search term
            /// prefixed with #.
            /// </summary>
            public const string SuchleistenPlatzhalter_Suchbegriff = "Auftragsnummer oder #Suchbegriff";

            // Symbolleisten
            public const string TBI_Aktualisieren = "Aktualisieren";
            public const string TBI_AuftragInStechuhr = "In Stechuhr";
            public const string TBI_AuftragsfilterListe = "Filterliste";
            public const string TBI_Export = "Export";
            public const string TBI_Hinzufügen = "Hinzufügen";
            public const string TBI_Löschen = "Löschen";
            public const string TBI_Mitarbeiterschablone = "Mitarbeiterschablone";
            public const string TBI_Navigation = "Navigation";
            public const string TBI_OfficeLens = "Office Lens";
            public const string TBI_QrCodeScannen = "QR-Code scannen";
            public const string TBI_RESET = "Zurücksetzen";

            // Texte
            public const string Text_Automatische_Anmeldung_Durchführen = "Für dieses Gerät wurde eine Einrichtung für den GEORG-Server {0} gefunden. Soll die Anmeldung automatisch durchgeführt werden?";
            public const string Text_Automatische_Anmeldung_Fehlgeschlagen = "Die automatische Anmeldung ist fehlgeschlagen. Bitte scannen Sie den Einrichtungs-QR-Code.";
            /// <summary>
            /// Text_NeuerAuftrag and Titel_NeuerAuftrag hold the same text but are separate
            /// constants, so each can change on its own.
            /// </summary>
            public const string Text_NeuerAuftrag = "Neuer Auftrag";
            public const string Text_NeuerAuftragDurchQR = "Scannen Sie den QR-Code des Auftrags.";

            // Titel
            public const string Titel_Adresse = "Adresse";
            public const string Titel_Adressverwaltung = "Adressen";
            public const string Titel_Auftragsdaten = "Auftragsdaten";
            public const string Titel_AuftragÄndern = "Auftrag ändern";
            public const string Titel_Aufträge = "Aufträge";
            public const string Titel_Beteiligte = "Beteiligte";
            public const string Titel_DokEx = "DokEx";
            public const string Titel_Einstellungen = "Einstellungen";
            public const string Titel_Export = "Export";
            public const string Titel_KMVerteilen = "Kilometer verteilen";
            public const string Titel_Materialerfassung = "Materialerfassung";
            public const string Titel_NeuerAuftrag = "Neuer Auftrag";
            public const string Titel_Notizen = "Notizen";
            public const string Titel_Notizen_Bearbeiten = "Notizen bearbeiten";
            public const string Titel_PostIt = "PostIt";
            public const string Titel_Zeiterfassung = "Zeiterfassung";
            public const string Titel_Übersicht = "Übersicht";

            // Kurzmeldungen
            public const string Toast_AuftragsQRCodeGefunden = "Auftrags-QR-Code gefunden";
            public const string Toast_EinstellungsQRCodeGefunden = "Einrichtungs-QR-Code gefunden";
            public const string Toast_GEO8PunktlisteGefunden = "GEO8-Punktliste gefunden";

            public const string Version_Auftragsfilterliste = "Die Auftragsfilterliste benötigt eine neuere Version des GEORG-Servers.";
        }

        /// <summary>
        /// Ein Bild in zwei Ausführungen: farbig (auf hellem Grund) und hell (auf farbigem Grund).
        /// Werte sind Bildnamen; fehlt das Bild, bleibt die Stelle leer.
        /// </summary>
        public class Icon
        {
            /// <summary>
            /// Both file names are built once, here, from one base name. Example: new
            /// Icon("kamera") gives Farbig "kamera_farbig.png" and Hell "kamera_hell.png". The base
            /// name is used exactly as given, and the constructor does not check that the files
            /// exist.
            /// </summary>
            public Icon(string name)
            {
                Farbig = name + "_farbig.png";
                Hell = name + "_hell.png";
            }
            public string Farbig { get; }
            public string Hell { get; }
        }

        /// <summary>
        /// Each Icon is created once, when Icons is first used, and every read returns that same
        /// instance. Base names are written in lowercase ASCII; Tätigkeit, for example, uses
        /// "taetigkeit".
        /// </summary>
        public static class Icons
        {
            public static Icon AddAuftrag { get; } = new Icon("add_auftrag");
            public static Icon AdrvEinePerson { get; } = new Icon("adrv_eine_person");
            public static Icon AdrvJuristischePerson { get; } = new Icon("adrv_juristische_person");
            public static Icon AdrvJuristischePerson_Highlight { get; } = new Icon("adrv_juristische_person_highlight");
            public static Icon AdrvZweiPerson { get; } = new Icon("adrv_zwei_person");
            public static Icon AktionStarten { get; } = new Icon("aktion_starten");
            public static Icon Alarm { get; } = new Icon("alarm");
            public static Icon Auftrag { get; } = new Icon("auftrag");
            public static Icon Bus { get; } = new Icon("bus");
            public static Icon Einstellungen { get; } = new Icon("einstellungen");
            public static Icon Euro { get; } = new Icon("euro");
            public static Icon Exportieren { get; } = new Icon("exportieren");
            public static Icon Filter { get; } = new Icon("filter");
            public static Icon GEOSOFT_Weltkugel { get; } = new Icon("weltkugel");
            public static Icon GEOWert_RA_icon { get; } = new Icon("geowert_ra");
            public static Icon GEOmobile_LITE_icon { get; } = new Icon("geomobile_lite");
            public static Icon Gemarkung { get; } = new Icon("gemarkung");
            public static Icon Incognito { get; } = new Icon("incognito");
            public static Icon Kamera { get; } = new Icon("kamera");
            public static Icon Karte { get; } = new Icon("karte");
            public static Icon Lage { get; } = new Icon("lage");
            public static Icon Mail { get; } = new Icon("mail");
            public static Icon MaterialItem { get; } = new Icon("material_item");
            public static Icon MaterialVerbrauch { get; } = new Icon("material_verbrauch");
            public static Icon Mitarbeiter { get; } = new Icon("mitarbeiter");
            public static Icon Navigation { get; } = new Icon("navigation");
            public static Icon Pause { get; } = new Icon("pause");
            public static Icon Person { get; } = new Icon("person");
            public static Icon QrCodeAuftrag { get; } = new Icon("qrcode_auftrag");
            public static Icon RustDeskLogo { get; } = new Icon("rustdesk");
            public static Icon SMS { get; } = new Icon("sms");
            public static Icon Speichern { get; } = new Icon("speichern");
            public static Icon Start { get; } = new Icon("start");
            public static Icon Stop { get; } = new Icon("stop");
            public static Icon Syncronisieren { get; } = new Icon("syncronisieren");
            public static Icon Telefon { get; } = new Icon("telefon");
            public static Icon Tätigkeit { get; } = new Icon("taetigkeit");
            public static Icon TätigkeitBemerkung { get; } = new Icon("taetigkeit_bemerkung");
            public static Icon Zeiten { get; } = new Icon("zeiten");
            public static Icon Zeitkonto_Aktualisieren { get; } = new Icon("zeitkonto_aktualisieren");

            /// <summary>
            /// Complete file names that have no _farbig/_hell pair, so they are used as they stand
            /// rather than through Icon.
            /// </summary>
            public const string IconDORRENIXWhite = "dorrenix_weiss.png";
            public const string IconDorrenix_Promo_Grafik_Vordergrund = "dorrenix_promo_vordergrund.png";
            public const string LadenAnimiert = "laden_animiert.gif";
            public const string QRCodeScan = "qrcode_scan.png";

            /// <summary>
            /// One image per file extension, named "dateityp_" plus the extension. Jpeg and Jpg,
            /// and Tif and Tiff, point to separate files.
            /// </summary>
            public const string IconFileTypeBmp = "dateityp_bmp.png";
            public const string IconFileTypeDoc = "dateityp_doc.png";
            public const string IconFileTypeDocx = "dateityp_docx.png";
            public const string IconFileTypeEml = "dateityp_eml.png";
            public const string IconFileTypeJpeg = "dateityp_jpeg.png";
            public const string IconFileTypeJpg = "dateityp_jpg.png";
            public const string IconFileTypeMsg = "dateityp_msg.png";
            public const string IconFileTypeOds = "dateityp_ods.png";
            public const string IconFileTypeOdt = "dateityp_odt.png";
            public const string IconFileTypePdf = "dateityp_pdf.png";
            public const string IconFileTypePng = "dateityp_png.png";
            public const string IconFileTypeTif = "dateityp_tif.png";
            public const string IconFileTypeTiff = "dateityp_tiff.png";
            public const string IconFileTypeTxt = "dateityp_txt.png";
            public const string IconFileTypeUnbekannt = "dateityp_unbekannt.png";
            public const string IconFileTypeXls = "dateityp_xls.png";
            public const string IconFileTypeXlsx = "dateityp_xlsx.png";
            public const string IconFileTypeZip = "dateityp_zip.png";
        }

        /// <summary>
        /// The colors are static readonly rather than const because Color is a struct, and a struct
        /// cannot be a C# constant. Each value is built once from its hex string when Farben is
        /// first used.
        /// </summary>
        public static class Farben
        {
            /// <summary>
            /// PrimaryColor, DetailColor and TitleBarColor hold the same hex value, but as three
            /// fields. Changing the accent color therefore means changing all three.
            /// </summary>
            public static readonly Color PrimaryColor = Color.FromHex("#CC3026");
            public static readonly Color DetailColor = Color.FromHex("#CC3026");
            public static readonly Color DetailColorBright = Color.FromHex("#E5675E");
            public static readonly Color DetailColorDark = Color.FromHex("#8E1F18");
            public static readonly Color TitleBarColor = Color.FromHex("#CC3026");

            public static readonly Color Text = Color.FromHex("#212121");
            public static readonly Color TextKontrast = Color.White;
            public static readonly Color GraueFarbe = Color.FromHex("#757575");
            public static readonly Color GrüneFarbe = Color.FromHex("#2E7D32");
            public static readonly Color RoteFarbe = Color.FromHex("#C62828");

            /// <summary>
            /// The numbered backgrounds are independent values and are not derived from
            /// ContentPageBackground.
            /// </summary>
            public static readonly Color ContentPageBackground = Color.FromHex("#F5F5F5");
            public static readonly Color ContentPageBackground01 = Color.FromHex("#FAFAFA");
            public static readonly Color ContentPageBackground02 = Color.FromHex("#FFFFFF");
            public static readonly Color ContentPageBackground03 = Color.FromHex("#EEEEEE");
            public static readonly Color ContentPageBackground04 = Color.FromHex("#F0F0F0");

            public static readonly Color ControlHintergrundfarbe = Color.FromHex("#37474F");
            public static readonly Color ControlHintergrundfarbe2 = Color.FromHex("#546E7A");

            /// <summary>
            /// AkzentFarbeVerlauf is an expression-bodied property, so it builds a new
            /// LinearGradientBrush on every read and each caller gets its own brush. The points
            /// (0,0) and (0,1) are relative to the painted area, so the gradient runs from top to
            /// bottom: PrimaryColor at offset 0 to DetailColorDark at offset 1.
            /// </summary>
            public static class Verläufe
            {
                /// <summary>
                /// Verlauf von der Akzentfarbe zur dunklen Akzentfarbe (Flyout, Einrichtungsseite, Zeitstrahl).
                /// </summary>
                public static LinearGradientBrush AkzentFarbeVerlauf => new LinearGradientBrush(
                    new GradientStopCollection { new GradientStop(PrimaryColor, 0f), new GradientStop(DetailColorDark, 1f) },
                    new Point(0, 0), new Point(0, 1));
            }
        }

        /// <summary>
        /// Sizes in Xamarin.Forms device-independent units. They are ints and convert to double
        /// wherever a layout property expects one.
        /// </summary>
        public static class Größen
        {
            public const int StandardButton = 40;
            public const int GroßerButton = 50;
            public const int RiesigerButton = 120;
            public const int Spacing = 10;
        }

        /// <summary>
        /// Font sizes are doubles, the type that Xamarin.Forms FontSize takes. Body and Standard
        /// are both 16 but remain separate constants.
        /// </summary>
        public static class Schriftgröße
        {
            public const double Small = 14;
            public const double Body = 16;
            public const double Standard = 16;
            public const double Medium = 18;
        }
    }
}
