// Stands in for Google Play services (Android.Gms.Common, .Common.Apis, .Location), Android.Locations and Firebase
// Messaging: the stand-in device has Play services; a client connects on the main loop and reports back. Push
// messages of subscribed topics come from files in the device storage (Firebase/<topic>.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailabilityLight : Java.Lang.Object
    {
        public virtual int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
    }

    public class GoogleApiAvailability : GoogleApiAvailabilityLight
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();
    }
}

namespace Android.Gms.Common.Apis
{
    /// <summary>A Play services API; the stand-in device has them all.</summary>
    public sealed class Api : Java.Lang.Object
    {
    }

    /// <summary>Client of Play services: Connect reports the connection to its callbacks on the main loop.</summary>
    public class GoogleApiClient : Java.Lang.Object
    {
        readonly List<Action> _Verbunden;

        GoogleApiClient(List<Action> verbunden) { _Verbunden = verbunden; }

        public void Connect()
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                foreach (var r in _Verbunden)
                    r();
            });
        }

        public void Disconnect() { }

        public class Builder : Java.Lang.Object
        {
            readonly List<Action> _Verbunden = new List<Action>();

            public Builder(Context context) { }

            public Builder AddApi(Api api) { return this; }
            public Builder AddConnectionCallbacks(Action onConnected)
            {
                _Verbunden.Add(onConnected);
                return this;
            }
            public GoogleApiClient Build() => new GoogleApiClient(_Verbunden);
        }
    }
}

namespace Android.Gms.Location
{
    using Android.Gms.Common.Apis;

    public interface IFusedLocationProviderClient { }

    class FusedLocationProviderClient : Java.Lang.Object, IFusedLocationProviderClient { }

    public static class LocationServices
    {
        public static Api API { get; } = new Api();

        public static IFusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public static class ActivityRecognition
    {
        public static Api API { get; } = new Api();
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
    }
}

namespace Firebase.Messaging
{
    /// <summary>
    /// Topic subscriptions of the app. The push server is the device storage: while the app runs, a file
    /// Firebase/&lt;topic&gt;.json ({"Name": ..., "Nummer": ...}) of a subscribed topic is removed and its data handed,
    /// as Android does, to the service that the app registers for the messaging event.
    /// </summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        const string Nachrichtenereignis = "com.google.firebase.MESSAGING_EVENT";
        readonly HashSet<string> _Themen = new HashSet<string>();
        string _Ordner;

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public void SubscribeToTopic(string topic)
        {
            lock (_Themen)
            {
                if (_Ordner == null)
                {
                    _Ordner = Xamarin.Essentials.Gerätespeicher.Ordner("Firebase");
                    Xamarin.Forms.Device.StartTimer(TimeSpan.FromMilliseconds(500), Zustellen);
                }
                _Themen.Add(topic);
            }
        }

        bool Zustellen()
        {
            string[] themen;
            lock (_Themen)
            {
                themen = _Themen.ToArray();
            }
            foreach (var thema in themen)
            {
                string datei = Path.Combine(_Ordner, thema + ".json");
                if (!File.Exists(datei))
                    continue;
                var daten = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(datei));
                File.Delete(datei);
                // The app's registration: a [Service] with an intent filter for the messaging event.
                var dienst = Assembly.GetEntryAssembly().GetTypes().First(t => t.GetCustomAttribute<ServiceAttribute>() != null
                    && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Nachrichtenereignis)));
                var intent = new Intent(Nachrichtenereignis) { Component = new ComponentName(dienst) };
                foreach (var wert in daten)
                    intent.PutExtra(wert.Key, wert.Value);
                Application.Context.StartService(intent);
            }
            return true;
        }
    }

    /// <summary>A received message: its data.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(Bundle bundle)
        {
            Data = bundle.Werte.ToDictionary(p => p.Key, p => p.Value as string);
        }

        public IDictionary<string, string> Data { get; }
    }

    /// <summary>The app's push receiver: each start hands the intent's message to OnMessageReceived.</summary>
    public class FirebaseMessagingService : Service
    {
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            OnMessageReceived(new RemoteMessage(intent.Extras ?? new Bundle()));
            return StartCommandResult.NotSticky;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}
