using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using AndroidX.Core.App;
using JallaTia.Klassen.Dependency;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(JallaTia.Droid.GEORGHelferDienst))]

namespace JallaTia.Droid
{
    /// <summary>
    /// Platform service of the Android app for the shared UI (DependencyService): storage, installer, media index,
    /// position, gallery, GPS foreground service, call notice, dialer and screen orientation.
    /// </summary>
    public class GEORGHelferDienst : IGEORGHelferDienst
    {
        /// <summary>
        /// Notification id of the call notice; one notice at a time.
        /// </summary>
        public const int TELEFONIEREN_NOTIFICATION_ID = 1200;

        public string GetExternalStoragePath()
        {
            return Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
        }

        /// <summary>
        /// Hands the newest downloaded APK in the cache folder to the installer.
        /// </summary>
        public Task ApkInstallieren()
        {
            var apk = new DirectoryInfo(FileSystem.CacheDirectory).GetFiles("*.apk").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
            if (apk == null)
                throw new FileNotFoundException("Kein heruntergeladenes Update im Cache.");
            return Plugin.XF.AppInstallHelper.InstallationHelper.InstallApkAsync(apk.FullName);
        }

        /// <summary>
        /// Puts the files into the media index, so that they are seen over USB and in the gallery.
        /// </summary>
        public void DateiSystemAktualisieren(string[] Pfad)
        {
            Android.Media.MediaScannerConnection.ScanFile(Android.App.Application.Context, Pfad, null, null);
        }

        public Task<Location> GetLocationAsync()
        {
            return Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10)));
        }

        public void GalleryZeigen(string Pfad)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(Pfad)), "image/*");
            intent.SetFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }

        public void GPSTrackerStarten()
        {
            KonstantenUndFunktionen.FordergrunddienstStarten();
        }

        public void GPSTrackerStoppen()
        {
            KonstantenUndFunktionen.FordergrunddienstStoppen();
        }

        /// <summary>
        /// Posts the call notice on the Telefonieren channel; tapping it opens the app with the number as "anruf".
        /// </summary>
        public void TelefonierenBenachrichtiung(string Name, string Nummer)
        {
            var intent = new Intent(MainActivity.Instanz, typeof(MainActivity));
            intent.PutExtra("anruf", Nummer);
            intent.SetFlags(ActivityFlags.SingleTop);
            var pendingIntent = PendingIntent.GetActivity(MainActivity.Instanz, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            var notification = new NotificationCompat.Builder(MainActivity.Instanz, KonstantenUndFunktionen.Telefonieren_CHANNEL)
                .SetContentTitle(Name)
                .SetContentText(Nummer)
                .SetSmallIcon(Resource.Drawable.georg_explorer_mgl)
                .SetContentIntent(pendingIntent)
                .Build();
            var manager = (NotificationManager)MainActivity.Instanz.GetSystemService(Context.NotificationService);
            manager.Notify(TELEFONIEREN_NOTIFICATION_ID, notification);
        }

        public void TelefonnummerWählen(string Nummer)
        {
            PhoneDialer.Open(Nummer);
        }

        /// <summary>
        /// The orientation of the activity's configuration (1 portrait, 2 landscape).
        /// </summary>
        public int GetScreenOrientation()
        {
            return (int)MainActivity.Instanz.Resources.Configuration.Orientation;
        }
    }
}
