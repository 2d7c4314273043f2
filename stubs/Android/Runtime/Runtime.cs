// Stands in for Mono.Android's Android.Runtime (JNI handle ownership, resource id updates) and Java.Lang.Object.
using System;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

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
    /// <summary>Base of the Java-backed objects; the handle is kept as given.</summary>
    public class Object : IDisposable
    {
        public IntPtr Handle { get; }

        public Object() { }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public void Dispose() { Dispose(true); }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    /// <summary>Java.IO.File as far as it is named: a path in the device storage.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { AbsolutePath = System.IO.Path.GetFullPath(path); }
        public string AbsolutePath { get; }
        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);
    }
}
