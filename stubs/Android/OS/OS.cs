// Stands in for Mono.Android's Android.OS: Bundle, Build.VERSION, BuildVersionCodes, IBinder.
using System.Collections.Generic;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        /// <summary>
        /// Only three of Android's version codes exist in this stub; their values match the API
        /// levels.
        /// </summary>
        Lollipop = 21, O = 26, Tiramisu = 33
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device reports Android 13.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    public interface IBinder { }

    /// <summary>A key-value bag, as Android's Bundle.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Werte = new Dictionary<string, object>();

        public void PutString(string key, string value) => Werte[key] = value;
        public string GetString(string key) => Werte.TryGetValue(key, out var w) ? w as string : null;
        public int GetInt(string key) => Werte.TryGetValue(key, out var w) && w is int i ? i : 0;
        public object Get(string key) => Werte.TryGetValue(key, out var w) ? w : null;
    }
}

namespace Android.Views
{
    [System.Flags]
    public enum SoftInput { AdjustPan = 32 }
}
