// Stand-in for Xamarin.Essentials.DeviceInfo, AppInfo and DeviceDisplay (Android build: Build, PackageManager,
// the display metrics). The device is a real phone (not an emulator) held upright, 1080 pixels wide at density 2.75; the app's
// package name and version come from the app's assembly (the one with the launcher activity), as Android reads them
// from the APK's manifest.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Essentials
{
    public enum DeviceIdiom
    {
        Phone
    }

    public enum DeviceType
    {
        Physical,
        Virtual
    }

    public static class DeviceInfo
    {
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static DeviceType DeviceType => DeviceType.Physical;
    }

    public static class AppInfo
    {
        static Assembly app;

        /// <summary>
        /// The app's assembly, as Android's manifest is made from it: the loaded assembly built against Mono.Android
        /// that holds the launcher activity ([Activity(MainLauncher = true)]); else the started program.
        /// </summary>
        static Assembly App
        {
            get
            {
                if (app != null)
                    return app;
                foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (a.IsDynamic || !a.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                        continue;
                    Type[] typen;
                    try { typen = a.GetTypes(); }
                    catch (ReflectionTypeLoadException ex) { typen = ex.Types.Where(t => t != null).ToArray(); }
                    if (typen.Any(IstLauncher))
                        return app = a;
                }
                return Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;
            }
        }

        static bool IstLauncher(Type typ)
        {
            foreach (CustomAttributeData attr in typ.GetCustomAttributesData())
            {
                if (attr.AttributeType.FullName != "Android.App.ActivityAttribute")
                    continue;
                if (attr.NamedArguments.Any(n => n.MemberName == "MainLauncher" && Equals(n.TypedValue.Value, true)))
                    return true;
            }
            return false;
        }

        static Version AppVersion => App.GetName().Version ?? new Version(1, 0, 0, 0);

        public static string PackageName => (App.GetName().Name ?? "app").ToLowerInvariant();

        public static string VersionString => $"{AppVersion.Major}.{AppVersion.Minor}.{Math.Max(AppVersion.Build, 0)}";

        public static string BuildString => Math.Max(AppVersion.Revision, 0).ToString();
    }

    public enum DisplayOrientation
    {
        Portrait,
        Landscape
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double density, DisplayOrientation orientation)
        {
            Width = width;
            Density = density;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Density { get; }

        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfoChangedEventArgs(DisplayInfo displayInfo)
        {
            DisplayInfo = displayInfo;
        }

        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 2.75, DisplayOrientation.Portrait);

        // The display of this device is never turned, so the event is never raised.
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
    }
}
