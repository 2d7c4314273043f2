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
    /// <summary>The Android side (issue 15): GPS foreground service through the platform service, call extra at launch.</summary>
    public class StartDiensteTests : IDisposable
    {
        readonly string home = Directory.CreateTempSubdirectory("jallatia-dienste").FullName;
        readonly string vorher = Environment.GetEnvironmentVariable("JALLATIA_HOME");

        public StartDiensteTests() => Environment.SetEnvironmentVariable("JALLATIA_HOME", home);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("JALLATIA_HOME", vorher);
            Directory.Delete(home, true);
        }

        static bool Benachrichtigt()
            => ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService))
                .GetActiveNotifications().Any(n => n.Notification.Text == "- Hintergrund GPS-Positionierung aktiv -");

        [Fact]
        public void GpsTrackerStartetUndStopptDenVordergrunddienst()
        {
            Einstellungen.GPSTrackerVerwenden = true;
            Einstellungen.LizenzID = "LIZ-4711";
            Xamarin.Forms.Forms.Init(null, null);
            var dienst = Xamarin.Forms.DependencyService.Get<JallaTia.Klassen.Dependency.IGEORGHelferDienst>();

            dienst.GPSTrackerStarten();
            Assert.True(GPSKonstanten.isRunning);
            Assert.True(Benachrichtigt());

            dienst.GPSTrackerStoppen();
            Assert.False(GPSKonstanten.isRunning);
            Assert.False(Benachrichtigt());
        }

        [Fact]
        public void OhneLizenzIdStartetKeinDienst()
        {
            Einstellungen.GPSTrackerVerwenden = true;
            Einstellungen.LizenzID = "";

            new GEORGHelferDienst().GPSTrackerStarten();

            Assert.False(GPSKonstanten.isRunning);
            Assert.False(Benachrichtigt());
            new GEORGHelferDienst().GPSTrackerStoppen();
        }

        [Fact]
        public void AnrufExtraBeimStartWaehltDieNummer()
        {
            using var app = AppTreiber.Starten(null, "--extra", "anruf=0123 456");

            Assert.Contains("[Gerät] Telefon: 0123 456", app.Ausgabe);
        }
    }
}
