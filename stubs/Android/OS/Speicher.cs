// Stands in for Android.OS.Environment (external storage), Android.Net.Uri and Android.Media.MediaScannerConnection
// (the media index of the device; the stand-in device has no gallery, so a scan only reports back).
using System;
using Android.Content;

namespace Android.OS
{
    public static class Environment
    {
        /// <summary>The shared external storage: a folder of the device storage.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Xamarin.Essentials.Geraetespeicher.Ordner("sdcard"));
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string _Text;
        Uri(string text) { _Text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Path => _Text.StartsWith("file://") ? _Text.Substring(7) : new System.Uri(_Text).AbsolutePath;
        public override string ToString() => _Text;
    }
}

namespace Android.Media
{
    /// <summary>The media scanner: scanned files enter the device's media index (what a gallery or a PC over USB sees).</summary>
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            foreach (var p in paths ?? Array.Empty<string>())
                callback?.OnScanCompleted(p, Android.Net.Uri.FromFile(new Java.IO.File(p)));
        }
    }
}
