// Stands in for Mono.Android's Android.Runtime (JNI handle ownership, resource id updates) and Java.Lang.Object.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    /// <summary>Resource ids are compiled constants here; nothing needs updating at run time.</summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    /// <summary>Base of the Java-backed objects; no Java object stands behind them.</summary>
    public class Object
    {
        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
    }
}

namespace Java.IO
{
    /// <summary>Java.IO.File as far as it is named: a path in the device storage.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
    }
}
