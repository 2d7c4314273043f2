// Stands in for Google Play services (Android.Gms.Common, .Common.Apis, .Location), Android.Locations and Firebase
// Messaging: the stand-in device has Play services; a client connects on the main loop and reports back.
using System;
using System.Collections.Generic;
using Android.Content;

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
    public sealed class Api : Java.Lang.Object
    {
        internal Api(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>Client of Play services: Connect reports the connection to its callbacks on the main loop.</summary>
    public class GoogleApiClient : Java.Lang.Object
    {
        readonly List<Api> _Apis;
        readonly List<Action> _Verbunden;

        GoogleApiClient(List<Api> apis, List<Action> verbunden) { _Apis = apis; _Verbunden = verbunden; }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            if (IsConnected)
                return;
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                IsConnected = true;
                foreach (var r in _Verbunden)
                    r();
            });
        }

        public void Disconnect() { IsConnected = false; }

        public class Builder : Java.Lang.Object
        {
            readonly List<Api> _Apis = new List<Api>();
            readonly List<Action> _Verbunden = new List<Action>();

            public Builder(Context context) { }

            public Builder AddApi(Api api) { _Apis.Add(api); return this; }
            public Builder AddConnectionCallbacks(Action onConnected) { _Verbunden.Add(onConnected); return this; }
            public GoogleApiClient Build() => new GoogleApiClient(_Apis, _Verbunden);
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
        public static Api API { get; } = new Api("LocationServices.API");

        public static IFusedLocationProviderClient GetFusedLocationProviderClient(Context context) => new FusedLocationProviderClient();
    }

    public static class ActivityRecognition
    {
        public static Api API { get; } = new Api("ActivityRecognition.API");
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
    /// <summary>Topic subscriptions of the app; the stand-in has no push server, so it only keeps them.</summary>
    public class FirebaseMessaging : Java.Lang.Object
    {
        readonly HashSet<string> _Themen = new HashSet<string>();

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public void SubscribeToTopic(string topic)
        {
            if (string.IsNullOrEmpty(topic))
                throw new ArgumentException("Topic must not be empty", nameof(topic));
            lock (_Themen) _Themen.Add(topic);
        }
    }
}
