/*
 * Runs a started Android service that, on a start action, posts an ongoing low-importance
 * notification to enter the foreground, marks the shared GPS state as running and subscribes to a
 * Firebase push topic named after the license ID. Callers send intents whose action is one of the
 * start and stop constants in KonstantenUndFunktionen. A stop action or destruction disconnects
 * the shared Play services client, stops GPS and clears the running flags. The per-instance
 * isStarted flag keeps repeated start intents from registering twice, while
 * GPSKonstanten.isRunning is the process-wide flag that KonstantenUndFunktionen checks before
 * starting the service.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using JallaTia.Klassen;
using Serilog;

namespace JallaTia.Droid
{
    /// <summary>
    /// Service that keeps background GPS tracking alive through a foreground notification and
    /// subscribes the license ID as a push topic.
    /// </summary>
    //https://docs.microsoft.com/de-de/xamarin/android/platform/android-o-behavior-changes/background-execution-limits?tabs=windows-vs
    [Service]
    public class GEORGVordergrundDienst : Service
    {
        /// <summary>
        /// Logger scoped to this service type; every branch of the start-command flow writes its
        /// diagnostics here.
        /// </summary>
        internal static ILogger log = IXRITRA.Logging.SerilogExtension.Logger.ForContext<GEORGVordergrundDienst>();
        private static readonly string TAG = typeof(GEORGVordergrundDienst).FullName;
        /// <summary>
        /// Channel ID used both when KanalErstellen creates the channel and when the notification
        /// builder posts to it, so the two always refer to the same channel.
        /// </summary>
        public const string URGENT_CHANNEL = "GEORGVordergrundDienstID";
        /// <summary>
        /// The same ID is passed to StartForeground and later to Cancel in OnDestroy, so both calls
        /// must keep using this value.
        /// </summary>
        private int SERVICE_RUNNING_NOTIFICATION_ID = 1100;
        /// <summary>
        /// Per-instance guard: set after a successful foreground registration and cleared in
        /// Stoppen, so a second start intent while running skips registration and the topic
        /// subscription.
        /// </summary>
        private bool isStarted;

        public override void OnCreate()
        {
            base.OnCreate();
        }

        //Kanal neu erstellen
        private void KanalErstellen()
        {
            // Notification channels exist only from Android 8.0 (API 26); on older versions this
            // is skipped and NotificationCompat ignores the channel ID.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                string channelName = "GEORGVordergrundDienstKanal";
                // Low importance lets the ongoing notification appear without sound.
                var importance = NotificationImportance.Low;
                var notificationChannel = new NotificationChannel(URGENT_CHANNEL, channelName, importance);
                // Public visibility shows the full notification content on the lock screen.
                notificationChannel.LockscreenVisibility = NotificationVisibility.Public;
                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Creating a channel with an ID that already exists reuses that channel, so
                // calling this on every registration does not add duplicates.
                manager.CreateNotificationChannel(notificationChannel);
            }
        }

        /// <summary>
        /// Dispatches on the intent's action. A null intent, as delivered on a sticky restart, a
        /// null action or a null license ID end early. ACTION_START_SERVICE with a non-blank
        /// license ID registers the foreground notification once if Play services are available;
        /// ACTION_STOP_SERVICE tears down and stops the service. Any exception is logged together
        /// with the intent state. Every path returns Sticky.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            try
            {
                if (intent == null)
                {
                    GEORGVordergrundDienst.log.Debug("GEORGVordergrundDienst.Onstart-Command: intent==null");
                    return StartCommandResult.Sticky;
                }
                else if (intent.Action == null)
                {
                    GEORGVordergrundDienst.log.Debug("GEORGVordergrundDienst.Onstart-Command: intent.Action==null");
                    return StartCommandResult.Sticky;
                }
                else if (Einstellungen.LizenzID == null)
                {
                    GEORGVordergrundDienst.log.Debug("GEORGVordergrundDienst.Onstart-Command: LizenzID==null");
                    return StartCommandResult.Sticky;
                }
                else if (JallaTia.Data.DATEN.Datenpfad == null)
                {
                    GEORGVordergrundDienst.log.Debug("GEORGVordergrundDienst.Onstart-Command: LizenzID==null");
                }

                GEORGVordergrundDienst.log.Information("Versuche Vordergrunddienst zu registrieren.");

                if (intent != null && intent.Action != null && Einstellungen.LizenzID != null)
                {
                    // Actions are compared by value against the shared constants; any other action
                    // passes through without effect.
                    if (intent.Action.Equals(KonstantenUndFunktionen.ACTION_START_SERVICE))
                    {
                        // A license ID that is empty or whitespace passes the null check above but
                        // is rejected here, since it becomes the push topic name below.
                        if (!string.IsNullOrWhiteSpace(Einstellungen.LizenzID))
                        {
                            // Example: a second start intent while running finds isStarted true
                            // and does nothing; if Play services are missing, isStarted stays
                            // false and a later start intent retries.
                            if (!isStarted && IsPlayServicesAvailable())
                            {
                                // The flags below are set only after StartForeground returns, so
                                // an exception here leaves both flags false.
                                RegisterForegroundService();
                                JallaTia.Droid.GPSTracker.GPSKonstanten.isRunning = true;
                                isStarted = true;

                                //Weil dies der auszulösende GCM Dialog ist, gilt hier bei Fehlern keine verharrende log.Error Anweisungen auslösen, da es sich um nicht-aktionsrelevante 
                                //Fehler im Umfeld handelt. Sollte dies doch notwendig sein dann aber log.Information verwenden
                                if (global::Firebase.Messaging.FirebaseMessaging.Instance != null)
                                {
                                    // Topic named after the license ID, so pushes sent to that
                                    // topic reach this device.
                                    global::Firebase.Messaging.FirebaseMessaging.Instance.SubscribeToTopic(Einstellungen.LizenzID);
                                }
                                else
                                {
                                    GEORGVordergrundDienst.log.Information("FirebaseMessaging.Instance==null");
                                    GEORGVordergrundDienst.log.Debug("Onstart-Command: FirebaseMessaging.Instance==null");
                                }
                            }
                        }
                        else
                        {
                            GEORGVordergrundDienst.log.Information("Die ID ist leer.");
                        }
                    }
                    else if (intent.Action.Equals(KonstantenUndFunktionen.ACTION_STOP_SERVICE))
                    {
                        GEORGVordergrundDienst.log.Information("Vordergrunddienst stoppen.");
                        // Stoppen runs here and again from OnDestroy once StopSelf ends the
                        // service, so its steps execute twice on this path.
                        Stoppen();
                        StopSelf();
                    }
                }
                else
                {
                    System.Text.StringBuilder tmp = new System.Text.StringBuilder();
                    if (intent == null)
                    {
                        tmp.Append("intent ist nicht vorhanden. | ");
                    }
                    if (intent.Action == null)
                    {
                        tmp.Append("intent.Action ist nicht vorhanden. | ");
                    }
                    if (Einstellungen.LizenzID == null)
                    {
                        tmp.Append("ID ist nicht vorhanden.");
                    }
                    GEORGVordergrundDienst.log.Information(tmp.ToString());
                }
            }
            catch (Exception ex)
            {
                // The nested checks keep the logging itself from dereferencing a null intent.
                if (intent == null)
                {
                    GEORGVordergrundDienst.log.Error<string>(ex, "OnstStartCommand", "intent=NULL");
                }
                else if (intent != null && intent.Action == null)
                {
                    GEORGVordergrundDienst.log.Error<string>(ex, "OnstStartCommand", "intentAction=NULL");
                }
                else
                {
                    GEORGVordergrundDienst.log.Error<string>(ex, "OnstStartCommand", "intentAction=" + intent.Action);
                }
            }
            //Must return either StartSticky or StartNotSticky - Sticky means service will be explict started and stopped,
            //NotSticky means if for some reason the service is stopped while strated it will not be automatically restarted
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Returns true only when GoogleApiAvailability exists and reports Success for this
        /// context; any other result code is logged and yields false, which blocks foreground
        /// registration.
        /// </summary>
        private bool IsPlayServicesAvailable()
        {
            if (Android.Gms.Common.GoogleApiAvailability.Instance == null)
            {
                GEORGVordergrundDienst.log.Information("GoogleApi nicht verfügbar. -> null");
                return false;
            }
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                GEORGVordergrundDienst.log.Information("GoogleApi nicht verfügbar. ConnectionResult:" + resultCode.ToString());
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returning null makes the service unbindable; it is driven only by start and stop
        /// requests.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        //Dienst stoppen
        private void Stoppen()
        {
            //Verbindung zur Goolge Playservice trennen.
            if (KonstantenUndFunktionen.PlayClient != null)
            {
                // Disconnects the process-wide client built in
                // KonstantenUndFunktionen.MitPlayServiceVerbinden; the static field is not cleared
                // and keeps the disconnected instance.
                KonstantenUndFunktionen.PlayClient.Disconnect();
            }
            // Resetting the process-wide flag lets
            // KonstantenUndFunktionen.FordergrunddienstStarten send a start intent again.
            JallaTia.Droid.GPSTracker.GPSKonstanten.StopGPS();
            JallaTia.Droid.GPSTracker.GPSKonstanten.isRunning = false;
            isStarted = false;
        }

        public override void OnDestroy()
        {
            // Cancels the foreground notification by the same ID given to StartForeground, then
            // stops tracking.
            var notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.Cancel(SERVICE_RUNNING_NOTIFICATION_ID);
            Stoppen();

            base.OnDestroy();
        }

        /// <summary>
        /// The channel is created first because on API 26 and later a foreground notification needs
        /// its channel to exist.
        /// </summary>
        private void RegisterForegroundService()
        {
            KanalErstellen();

            var notification = new NotificationCompat.Builder(this, URGENT_CHANNEL)
                     .SetContentTitle("GEORG")
                     .SetContentText("- Hintergrund GPS-Positionierung aktiv -")
                     .SetSmallIcon(Resource.Drawable.georg_explorer_mgl)
                     .SetContentIntent(BuildIntentToShowMainActivity())
                     .SetOngoing(true) // if set to true, the user can't swipe away the notification
                .Build();
            // Promotes the service to the foreground with the ongoing notification, which exempts
            // it from background execution limits.
            StartForeground(SERVICE_RUNNING_NOTIFICATION_ID, notification);
        }

        /// <summary>
        /// Builds the notification's tap action, a PendingIntent launching MainActivity with
        /// SingleTop and ClearTask; Immutable satisfies the mutability flag Android 12 requires,
        /// and UpdateCurrent with request code 0 updates any matching pending intent.
        /// </summary>
        private PendingIntent BuildIntentToShowMainActivity()
        {
            var notificationIntent = new Intent(this, typeof(MainActivity));
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);

            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            return pendingIntent;
        }
    }
}
