/*
 * Drives the app's first setup by QR code. QrBild renders a text as a black-on-white PNG in the
 * home's Kamera folder, and the tests then tap the QR-Code button and read the app output. The
 * positive test starts a server on an edited copy of the sample data and scans a setup code that
 * names that server. It checks the notification and flyout, then reloads the saved data to confirm
 * the token, server address and licence id. The negative test scans other text twice and expects
 * the rejection each time, with the setup page still shown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JallaTia.Data;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>First setup by the setup QR code from the first-setup page (issue 6).</summary>
    public class EinrichtungTests
    {
        /// <summary>A picture of a QR code with this text, "taken" by the camera (ZXing.Net's writer).</summary>
        internal static void QrBild(string home, string name, string text)
        {
            // The image takes the size of the returned matrix rather than the 300 constants.
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 300, 300);
            using var bild = new Image<L8>(matrix.Width, matrix.Height);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    bild[x, y] = new L8(matrix[x, y] ? (byte)0 : (byte)255);
            Directory.CreateDirectory(Path.Combine(home, "Kamera"));
            string datei = Path.Combine(home, "Kamera", name + ".png");
            bild.SaveAsPng(datei);
            // The write time is now plus the file count in Kamera, so pictures written in quick
            // succession still get strictly increasing times; e.g. the second picture gets now + 2
            // s.
            File.SetLastWriteTimeUtc(datei, DateTime.UtcNow.AddSeconds(Directory.GetFiles(Path.Combine(home, "Kamera")).Length));
        }

        [Fact]
        public async Task EinrichtungsQrCodeHoltDieKonfigurationUndZeigtAppShell()
        {
            // The sample data hold no licence id; this user's configuration carries one, which opens the GPS tracker.
            string home = Directory.CreateTempSubdirectory("jallatia-einrichtung").FullName;
            string daten = Path.Combine(home, "daten.json");
            // Plain text replacement puts the licence id before every "Lizenznehmer" key, so the
            // sample data must spell that key exactly this way.
            File.WriteAllText(daten, File.ReadAllText(Umgebung.Beispieldaten).Replace("\"Lizenznehmer\": ", "\"LizenzID\": \"LIZ-4711\", \"Lizenznehmer\": "));
            await using var server = await GeorgServer.Program.StartenAsync(daten);
            // The code carries this test's own server address, so the configuration comes from the
            // server started above.
            QrBild(home, "einrichtung", $"GTGE\n2\n\ntok-mlindner-7f3a9c\nmlindner\nMartin Lindner\n{server.HttpAdresse}\n");
            using (var app = AppTreiber.Starten(home))
            {
                app.Befehl("tap QR-Code");
                app.WarteAuf("[Gerät] Benachrichtigung: GEORG: - Hintergrund GPS-Positionierung aktiv -");
                app.ZeigenBis("Flyout:", "#lblGeorgBenutzername: Martin Lindner", "#lblLizenznehmer: Vermessungsbüro Lindner & Partner");
            }

            // Only after the app has closed are the stored data loaded in-process, to see what the
            // scan saved.
            DATEN.Datenladen(Path.Combine(home, "files", "DORRENIX"));
            try
            {
                Assert.Equal("tok-mlindner-7f3a9c", DATEN.Programmparameter.GeorgOnlineUserToken);
                Assert.Equal(server.HttpAdresse, DATEN.Programmparameter.JallaTiaServer);
                Assert.Equal("LIZ-4711", DATEN.Programmparameter.Lizenz.LizenzID);
            }
            finally
            {
                // DATEN is used through its type, so its database is closed and the parameters
                // cleared before the folder holding that database is deleted.
                DATEN.Datenbank.Close();
                DATEN.Programmparameter = null;
                Directory.Delete(home, true);
            }
        }

        [Fact]
        public void KeinEinrichtungsQrCodeWirdAbgelehnt()
        {
            using var app = AppTreiber.Starten();
            QrBild(app.Home, "fremd", "Hallo\nkein Einrichtungscode");

            app.Befehl("tap QR-Code");
            app.WarteAuf("Das ist kein gültiger Auftrags-QR-Code.");
            app.Befehl("OK");
            // The page stays as it was, ready for the next scan.
            app.Befehl("tap QR-Code");
            app.WarteAuf("Das ist kein gültiger Auftrags-QR-Code.");
            app.Befehl("OK");

            string seite = app.Befehl("show");
            Assert.Contains("[frmNeuerAuftrag]", seite);
            // No "Flyout:" in the dump means the shell was never shown.
            Assert.DoesNotContain("Flyout:", seite);
        }
    }
}
