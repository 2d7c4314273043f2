// Stands in for Mono.Android's Android.App: Application, Activity, Service, BroadcastReceiver, their attributes,
// and the lifecycle that Android drives (the launcher in Launcher/ calls it).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    public enum Result { }

    public enum StartCommandResult { Sticky = 1, NotSticky = 2 }

    public enum StartCommandFlags { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Views.SoftInput WindowSoftInputMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
    }

    /// <summary>The process-wide application object; Application.Context is the one created at launch.</summary>
    public class Application : ContextWrapper
    {
        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityStarted(Activity activity);
        }

        static Context _Context;
        readonly List<IActivityLifecycleCallbacks> _Rückrufe = new List<IActivityLifecycleCallbacks>();

        /// <summary>The application context; before launch a plain context of the device.</summary>
        public static Context Context => _Context ??= new Application();

        public Application() { _Context ??= this; }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            _Context = this;
        }

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_Rückrufe)
            {
                _Rückrufe.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (_Rückrufe)
            {
                _Rückrufe.Remove(callback);
            }
        }

        internal static void Melden(Action<IActivityLifecycleCallbacks> aufruf)
        {
            if (_Context is Application app)
            {
                IActivityLifecycleCallbacks[] liste;
                lock (app._Rückrufe)
                {
                    liste = app._Rückrufe.ToArray();
                }
                foreach (var r in liste)
                    aufruf(r);
            }
        }
    }

    /// <summary>An activity with the lifecycle Android drives: create, start, resume, pause, new intents.</summary>
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        /// <summary>The device is held upright, so the requested orientation changes nothing.</summary>
        public ScreenOrientation RequestedOrientation { get; set; }

        /// <summary>The stand-in's configuration has the font scale the app asks for (1.0) already.</summary>
        public void ApplyOverrideConfiguration(Configuration overrideConfiguration) { }

        public virtual void SetTheme(int resid) { }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application.Melden(r => r.OnActivityCreated(this, savedInstanceState));
        }

        protected virtual void OnStart() { Application.Melden(r => r.OnActivityStarted(this)); }
        protected virtual void OnResume() { Application.Melden(r => r.OnActivityResumed(this)); }
        protected virtual void OnPause() { Application.Melden(r => r.OnActivityPaused(this)); }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public virtual void OnBackPressed() { }

        // Called by the launcher and by StartActivity, as Android's activity thread does.
        internal void LebenszyklusErstellen(Intent intent, Bundle bundle)
        {
            Intent = intent;
            OnCreate(bundle);
            OnStart();
        }

        internal void LebenszyklusFortsetzen() => OnResume();
        internal void LebenszyklusPausieren() => OnPause();
        internal void NeuerIntent(Intent intent) => OnNewIntent(intent);

        // The back button goes to the app in front: another app that ours started closes, and ours resumes.
        internal void ZurückGedrückt()
        {
            if (Aktivitäten.AndereAppVorn)
            {
                Aktivitäten.AndereAppVorn = false;
                LebenszyklusFortsetzen();
            }
            else
                OnBackPressed();
        }
    }

    /// <summary>The running activities; StartActivity of the running one hands it the new intent.</summary>
    public static class Aktivitäten
    {
        public static Activity Aktuelle { get; internal set; }

        /// <summary>True while another app that ours started is in front.</summary>
        public static bool AndereAppVorn { get; internal set; }

        /// <summary>Another app comes to the front: Android pauses the running activity.</summary>
        public static void AndereAppStarten()
        {
            AndereAppVorn = true;
            Aktuelle?.LebenszyklusPausieren();
        }

        internal static void Starten(Intent intent)
        {
            var ziel = intent?.Component?.Klasse;
            if (Aktuelle != null && (ziel == null || ziel.IsInstanceOfType(Aktuelle)))
            {
                Aktuelle.NeuerIntent(intent);
                return;
            }
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                Console.WriteLine($"[Gerät] Anzeigen: {intent.Data.Path}");
            else
                Console.WriteLine($"[Gerät] Aktivität: {ziel?.FullName ?? intent?.Action}");
        }
    }

    /// <summary>A service with Android's lifecycle: created on the first start, OnStartCommand per start, destroyed on stop.</summary>
    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
            => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy() { }

        public void StartForeground(int id, Notification notification)
        {
            ((NotificationManager)GetSystemService(NotificationService)).Notify(id, notification);
        }

        public void StopSelf() => Dienste.Stoppen(new Intent(this, GetType()));
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    /// <summary>The services of the process, by class: start creates on first use, stop destroys.</summary>
    public static class Dienste
    {
        static readonly Dictionary<Type, Service> Laufende = new Dictionary<Type, Service>();
        static int _StartId;

        internal static ComponentName Starten(Context context, Intent intent)
        {
            var klasse = intent.Component.Klasse;
            Auf(() =>
            {
                Service dienst;
                bool neu = false;
                lock (Laufende)
                {
                    if (!Laufende.TryGetValue(klasse, out dienst))
                    {
                        dienst = (Service)Activator.CreateInstance(klasse, true);
                        dienst.BasisSetzen(Application.Context);
                        Laufende[klasse] = dienst;
                        neu = true;
                    }
                }
                if (neu)
                    dienst.OnCreate();
                dienst.OnStartCommand(intent, 0, ++_StartId);
            });
            return intent.Component;
        }

        internal static bool Stoppen(Intent intent)
        {
            var klasse = intent.Component.Klasse;
            Service dienst;
            lock (Laufende)
            {
                if (!Laufende.TryGetValue(klasse, out dienst))
                    return false;
                Laufende.Remove(klasse);
            }
            Auf(() => dienst.OnDestroy());
            return true;
        }

        // Android runs service callbacks on the main thread; without a running main loop they run right here.
        static void Auf(Action aktion)
        {
            var schleife = Xamarin.Forms.Platform.Android.Hauptschleife.Aktuelle;
            if (schleife == null || schleife.IstHauptthread)
                aktion();
            else
                schleife.Senden(aktion);
        }
    }
}

