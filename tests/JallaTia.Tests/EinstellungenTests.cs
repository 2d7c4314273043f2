using System;
using System.Threading.Tasks;
using Xunit;
using Xunit.Abstractions;

namespace JallaTia.Tests
{
    /// <summary>Settings page (issue 14).</summary>
    public class EinstellungenTests
    {
        readonly ITestOutputHelper _Aus;
        public EinstellungenTests(ITestOutputHelper aus) => _Aus = aus;

        [Fact]
        public async Task Erkunden()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            try
            {
                foreach (var b in new[] { "tap lblGeorgBenutzername", "tap Nach Updates suchen", "WAIT", "show", "MKUPD", "tap Nach Updates suchen", "WAIT", "show", "tap Update nicht installieren", "WAIT", "show", "tap Nach Updates suchen", "WAIT", "tap Update herunterladen und installieren", "WAIT", "show",
                    "tap NFC-Tag erstellen", "WAIT", "show", "tap Fingerabdruck-Sperre", "WAIT", "show", "tap GPS-Tracker", "WAIT", "show",
                    "tap Diagnosedaten senden (einfach)", "WAIT", "OK", "tap Einrichtungs-QR-Code erneut scannen", "WAIT", "show", "STOP", "tap Verbindung testen", "OK", "WAIT", "show" })
                {
                    if (b == "WAIT") System.Threading.Thread.Sleep(2000);
                    else if (b == "MKUPD") { var o = System.IO.Path.Combine(u.Home, "Updates"); System.IO.Directory.CreateDirectory(o); System.IO.File.WriteAllText(System.IO.Path.Combine(o, "update.json"), "{\"versionName\": \"2.0.0\", \"apk\": \"app.apk\"}"); System.IO.File.WriteAllText(System.IO.Path.Combine(o, "app.apk"), "x"); }
                    else if (b == "STOP") await u.Server.DisposeAsync();
                    else app.Befehl(b);
                }
                foreach (var f in System.IO.Directory.GetFiles(u.Home, "*", System.IO.SearchOption.AllDirectories)) _Aus.WriteLine(f);
                foreach (var f in System.IO.Directory.GetFiles(u.Home, "*", System.IO.SearchOption.AllDirectories)) if (f.Contains("NFC") || f.EndsWith("Mail.txt")) System.IO.File.AppendAllText("/tmp/einst/dateien.txt", f + "\n" + System.IO.File.ReadAllText(f) + "\n");
            }
            finally { _Aus.WriteLine(app.Ausgabe); System.IO.File.WriteAllText("/tmp/einst/aus.txt", app.Ausgabe); }
        }
    }
}
