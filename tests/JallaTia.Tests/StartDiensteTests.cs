/*
 * Tests the Android side in-process. The constructor points JALLATIA_HOME at a fresh temporary
 * folder, and Dispose restores the previous value and removes the folder, so every test starts
 * from an empty home. The GPS tests start and stop the foreground service through the helper
 * service. They check both GPSKonstanten.isRunning and the notification manager for the service's
 * notification. The other tests start the app with a launch extra, or drop a message file into the
 * Firebase folder, and read the device lines in the app output.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using JallaTia.Droid;
using JallaTia.Droid.GPSTracker;
using JallaTia.Klassen;
using Xunit;

namespace JallaTia.Tests
{
    /// <summary>The Android side (issues 15, 22): GPS foreground service through the platform service, call extra at launch, call messages.</summary>
    public class StartDiensteTests : IDisposable
    {
        readonly string home = Directory.CreateTempSubdirectory("jallatia-dienste").FullName;
        /// <summary>
        /// Field initialisers run before the constructor body, so this keeps the value from before
        /// the change.
        /// </summary>
        readonly string vorher = Environment.GetEnvironmentVariable("JALLATIA_HOME");

        public StartDiensteTests() => Environment.SetEnvironmentVariable("JALLATIA_HOME", home);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("JALLATIA_HOME", vorher);
            Directory.Delete(home, true);
        }

        /// <summary>
        /// True while any active notification carries the GPS service's text.
        /// </summary>
        static bool Benachrichtigt()
            => ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService))
                .GetActiveNotifications().Any(n => n.Notification.Text == "- Hintergrund GPS-Positionierung aktiv -");

        [Fact]
        public void GpsTrackerStartetUndStopptDenVordergrunddienst()
        {
            // Both the switch and a non-empty licence id are set; OhneLizenzIdStartetKeinDienst
            // shows an empty id blocks the start.
            Einstellungen.GPSTrackerVerwenden = true;
            Einstellungen.LizenzID = "LIZ-4711";
            // Forms is initialised so DependencyService can return the platform's
            // IGEORGHelferDienst.
            Xamarin.Forms.Forms.Init(null, null);
            var dienst = Xamarin.Forms.DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>();

            dienst.GPSTrackerStarten();
            Assert.True(GPSKonstanten.isRunning);
            Assert.True(Benachrichtigt());

            dienst.GPSTrackerStoppen();
            Assert.False(GPSKonstanten.isRunning);
            Assert.False(Benachrichtigt());

            // The stop action delivered as a start command ends the service too (issue 32, find 3).
            dienst.GPSTrackerStarten();
            var stopp = new Intent(Application.Context, typeof(GEORGVordergrundDienst));
            stopp.SetAction(JallaTia.Droid.KonstantenUndFunktionen.ACTION_STOP_SERVICE);
            Application.Context.StartService(stopp);
            Assert.False(GPSKonstanten.isRunning);
            Assert.False(Benachrichtigt());
            // The service must start again after the stop action. The final stop leaves it off for
            // later tests.
            dienst.GPSTrackerStarten();
            Assert.True(Benachrichtigt());
            dienst.GPSTrackerStoppen();
        }

        [Fact]
        public void OhneLizenzIdStartetKeinDienst()
        {
            Einstellungen.GPSTrackerVerwenden = true;
            Einstellungen.LizenzID = "";

            new GEORGHelferDienst().GPSTrackerStarten();

            Assert.False(GPSKonstanten.isRunning);
            Assert.False(Benachrichtigt());
            // The stop call ends anything that did start, so nothing carries over into later
            // tests.
            new GEORGHelferDienst().GPSTrackerStoppen();
        }

        [Fact]
        public void AnrufExtraBeimStartWähltDieNummer()
        {
            // No home folder is given, only the launch extra "anruf" with a number.
            using var app = AppTreiber.Starten(null, "--extra", "anruf=0123 456");

            Assert.Contains("[Gerät] Telefon: 0123 456", app.Ausgabe);
        }

        [Fact]
        public async System.Threading.Tasks.Task PushNachrichtAnDenBenutzerWirdZurAnrufBenachrichtigung()
        {
            await using var u = await Umgebung.StartenAsync();
            using var app = u.AppStarten();
            string ordner = Directory.CreateDirectory(Path.Combine(u.Home, "Firebase")).FullName;
            // A message named after another token must stay in place and must not be shown.
            File.WriteAllText(Path.Combine(ordner, "niemand.json"), "{\"Name\":\"Niemand\",\"Nummer\":\"0000\"}");
            // Written beside and moved in, so that the message appears whole.
            File.WriteAllText(Path.Combine(ordner, "neu"), "{\"Name\":\"Büro Lindner\",\"Nummer\":\"0351 4711\"}");
            // The file name is the user's token. The app consumes that message and deletes the
            // file, as the next asserts check.
            File.Move(Path.Combine(ordner, "neu"), Path.Combine(ordner, "tok-mlindner-7f3a9c.json"));

            app.WarteAuf("[Gerät] Benachrichtigung: Büro Lindner: 0351 4711");
            Assert.False(File.Exists(Path.Combine(ordner, "tok-mlindner-7f3a9c.json")));
            Assert.True(File.Exists(Path.Combine(ordner, "niemand.json")));
            Assert.DoesNotContain("Niemand", app.Ausgabe);
        }
    }
}
