/*
 * Holds process-wide Android state and helpers: the Play services client, the fused location
 * provider, the intent action names understood by GEORGVordergrundDienst and a shared WebClient.
 * MitPlayServiceVerbinden builds and connects the client, and GPSProvider is filled only once the
 * connection callback fires. BenachrichtigungsKanäleErstellen prepares the call-notification
 * channel, while FordergrunddienstStarten and FordergrunddienstStoppen send start and stop intents
 * to the foreground service. MainActivity.AppStarten calls the first two, so MainActivity.Instanz
 * must be set before them.
 */
using Android.App;
using Android.Content;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using IXRITRA.Logging;
using JallaTia.Data;
using JallaTia.Droid.GPSTracker;
using JallaTia.Klassen;
using Serilog;
using System;
using System.Net;
using System.Reflection;
using Xamarin.Essentials;

namespace JallaTia.Droid
{
    public class KonstantenUndFunktionen
    {
        internal static ILogger log = SerilogExtension.Logger.ForContext<KonstantenUndFunktionen>();
        /// <summary>
        /// Static and shared with GEORGVordergrundDienst, which disconnects it when the service
        /// stops.
        /// </summary>
        public static Android.Gms.Common.Apis.GoogleApiClient PlayClient;
        /// <summary>
        /// Stays null until the Play services connection succeeds; code reading it earlier finds
        /// null.
        /// </summary>
        public static IFusedLocationProviderClient GPSProvider;

        /// <summary>
        /// Both this class and GEORGVordergrundDienst refer to these fields, so the start and stop
        /// values only need to differ from each other.
        /// </summary>
        public static string ACTION_START_SERVICE = "ACTION_START_SERVICE";
        public static string ACTION_STOP_SERVICE = "ACTION_STOP_SERVICE";
        public static string SERVICE_STARTED_KEY = "SERVICE_STARTED_KEY";
        public const string Telefonieren_CHANNEL = "GEORGTelefonBenachrichtigungID";
        public static WebClient Webclient = new WebClient();
        LocationManager locationManager = Platform.AppContext.GetSystemService(Context.LocationService) as LocationManager;

        /// <summary>
        ///Verbindung zur Google API für GPS aufbauen
        /// </summary>
        public static void MitPlayServiceVerbinden()
        {
            try
            {
                PlayClient = new Android.Gms.Common.Apis.GoogleApiClient.Builder(MainActivity.Instanz)
                .AddApi(Android.Gms.Location.LocationServices.API)
                //https://developer.android.com/guide/topics/location/faq.html#faq
                .AddConnectionCallbacks(() =>
                {
                    // Runs after Connect succeeds; if the connection never completes, GPSProvider
                    // stays null.
                    GPSProvider = LocationServices.GetFusedLocationProviderClient(MainActivity.Instanz);
                })
                .AddApi(Android.Gms.Location.ActivityRecognition.API)
                .Build();

                PlayClient.Connect();

                //Bei GPS-TouchDienst auch IXRITRA-Benachrichtigung empfangen. Unabhängig vom Vordergrund aber egal unter welchem Status
                if (DATEN.Programmparameter != null && !string.IsNullOrWhiteSpace(DATEN.Programmparameter.GeorgOnlineUserToken))
                {
                    // Skipped when program parameters are missing or the token is blank, since the
                    // token becomes the topic name.
                    global::Firebase.Messaging.FirebaseMessaging.Instance.SubscribeToTopic(DATEN.Programmparameter.GeorgOnlineUserToken);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged under this method's name and not rethrown, so startup
                // continues without a connected client.
                KonstantenUndFunktionen.log.Error(ex, System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }

        public static void BenachrichtigungsKanäleErstellen()
        {
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                string channelName = "GEORG Telefon Benachrichtigung";
                var importance = NotificationImportance.Low;
                var notificationChannel = new NotificationChannel(Telefonieren_CHANNEL, channelName, importance);
                notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                var manager = (NotificationManager)MainActivity.Instanz.GetSystemService(Context.NotificationService);
                manager.CreateNotificationChannel(notificationChannel);
            }
        }

        public static void FordergrunddienstStarten()
        {
            // Starts only when tracking is enabled in settings and the shared running flag is
            // false; the service itself sets that flag once it reaches the foreground.
            if (Einstellungen.GPSTrackerVerwenden)
            {
                if (!GPSKonstanten.isRunning)
                {
                    try
                    {
                        Intent startIntent = new Intent(Android.App.Application.Context, typeof(JallaTia.Droid.GEORGVordergrundDienst));
                        startIntent.SetAction(ACTION_START_SERVICE);
                        Android.App.Application.Context.StartService(startIntent);
                    }
                    catch(Exception ex)
                    {
                        // Exceptions from starting the service are logged as warnings and not
                        // rethrown.
                        log.Warning(ex, "FordergrunddienstStarten");
                    }
                }
            }
        }
        public static void FordergrunddienstStoppen()
        {
            //Hier darf die KonstantenUndFunktionen.Webclient nicht verwendet werden, da beim Beenden nicht mehr Nutzbar. 
            log.TraceStart(MethodInfo.GetCurrentMethod().Name);

            Intent startIntent = new Intent(Android.App.Application.Context, typeof(JallaTia.Droid.GEORGVordergrundDienst));
            startIntent.SetAction(ACTION_STOP_SERVICE);
            // StopService ends the service, whose OnDestroy runs Stoppen to cancel the
            // notification and stop GPS.
            Android.App.Application.Context.StopService(startIntent);
            // Cleared here as well, so FordergrunddienstStarten can start tracking again at once.
            GPSKonstanten.isRunning = false;
        }
    }
}
