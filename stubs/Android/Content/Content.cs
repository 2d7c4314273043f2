// Stands in for Mono.Android's Android.Content, Android.Content.PM and Android.Content.Res: contexts, intents,
// resources with their configuration, and the constants 001 names.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    /// <summary>The app's context: system services, services, activities, resources.</summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";

        protected Context() { }
        protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Resources Resources => BaseContext?.Resources ?? Resources.System;

        public virtual Context BaseContext => null;

        public virtual object GetSystemService(string name) => Systemdienste.Holen(name);

        /// <summary>
        /// The given configuration becomes the whole configuration of the new resources, and the
        /// base context's resources are not consulted; Android instead applies the override on top
        /// of the context's current configuration.
        /// </summary>
        public virtual Context CreateConfigurationContext(Configuration overrideConfiguration)
            => new KonfigurationsKontext(this, new Resources(overrideConfiguration));

        public virtual ComponentName StartService(Intent service) => Dienste.Starten(this, service);

        public virtual bool StopService(Intent service) => Dienste.Stoppen(service);

        public virtual void StartActivity(Intent intent) => Aktivitäten.Starten(intent);
    }

    /// <summary>A context that hands every call to its base context.</summary>
    public class ContextWrapper : Context
    {
        Context _Basis;

        public ContextWrapper() { }
        public ContextWrapper(Context @base) { _Basis = @base; }
        protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public override Context BaseContext => _Basis;

        protected virtual void AttachBaseContext(Context @base)
        {
            _Basis = @base;
        }

        internal void BasisSetzen(Context @base) => AttachBaseContext(@base);
    }

    /// <summary>The context CreateConfigurationContext returns: own resources, all else from its origin.</summary>
    class KonfigurationsKontext : ContextWrapper
    {
        readonly Resources _Resources;
        public KonfigurationsKontext(Context basis, Resources resources) : base(basis) { _Resources = resources; }
        public override Resources Resources => _Resources;
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type klasse) { Klasse = klasse; }
        public Type Klasse { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        SingleTop = 0x20000000,
        ClearTask = 0x00008000,
    }

    /// <summary>An intent: action, target class, data and extras.</summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action) { Action = action; }
        /// <summary>
        /// packageContext is ignored in this stub, and the component records only the type, where
        /// Android also takes the package name from that context.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = new ComponentName(type); }

        public string Action { get; set; }
        public ComponentName Component { get; set; }
        public Bundle Extras { get; private set; }
        public Android.Net.Uri Data { get; private set; }

        /// <summary>
        /// The type argument is dropped in this stub, unlike Android, which stores the MIME type
        /// with the data.
        /// </summary>
        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>The stand-in has one task and one activity: the flags change nothing.</summary>
        public Intent SetFlags(ActivityFlags flags) { return this; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras?.GetString(name);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    /// <summary>The system services that 001 asks for, one instance each per process.</summary>
    static class Systemdienste
    {
        static readonly Dictionary<string, object> Dienste = new Dictionary<string, object>();

        public static object Holen(string name)
        {
            lock (Dienste)
            {
                if (!Dienste.TryGetValue(name, out var dienst))
                {
                    dienst = name switch
                    {
                        Context.NotificationService => new NotificationManager(),
                        Context.LocationService => new Android.Locations.LocationManager(),
                        _ => null,
                    };
                    if (dienst != null)
                        Dienste[name] = dienst;
                }
                return dienst;
            }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation { Portrait = 1 }

    public enum Permission { }

    public enum PackageInstallStatus
    {
        /// <summary>
        /// Android's Failure (1) and FailureAborted (3) have no members here, so those codes print
        /// as bare numbers.
        /// </summary>
        PendingUserAction = -1, Success = 0, FailureBlocked = 2,
        FailureInvalid = 4, FailureConflict = 5, FailureStorage = 6, FailureIncompatible = 7,
    }

    public class PackageInstaller : Java.Lang.Object
    {
        public const string ExtraStatus = "android.content.pm.extra.STATUS";
        public const string ExtraStatusMessage = "android.content.pm.extra.STATUS_MESSAGE";
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Portrait = 1 }

    /// <summary>Device configuration: font scale and orientation (the stand-in device is held upright).</summary>
    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1.0f;
        public Orientation Orientation => Orientation.Portrait;

        /// <summary>A new configuration has the defaults already.</summary>
        public void SetToDefaults() { }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
    }

    /// <summary>The resources of a context: its configuration and display metrics.</summary>
    public class Resources : Java.Lang.Object
    {
        /// <summary>The device's own configuration, shared by all contexts without an override.</summary>
        public static Resources System { get; } = new Resources(new Configuration());

        public Resources(Configuration configuration)
        {
            Configuration = configuration;
        }

        public Configuration Configuration { get; }
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>
        /// Only the font scale is copied and metrics is ignored in this stub, where Android takes
        /// over the whole configuration and the display metrics.
        /// </summary>
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            Configuration.FontScale = config.FontScale;
        }
    }
}
