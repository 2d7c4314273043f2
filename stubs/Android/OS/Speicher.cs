// Stands in for Android.OS.Environment (external storage), Android.Net.Uri and Android.Media.MediaScannerConnection
// (the media index of the device; the stand-in device has no gallery, so a scan changes nothing).
using Android.Content;

namespace Android.OS
{
    public static class Environment
    {
        /// <summary>The shared external storage: a folder of the device storage.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Xamarin.Essentials.Gerätespeicher.Ordner("sdcard"));
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        Uri(string path) { Path = path; }
        public static Uri FromFile(Java.IO.File file) => new Uri(file.AbsolutePath);
        public string Path { get; }
    }
}

namespace Android.Media
{
    /// <summary>The media scanner: scanned files enter the device's media index (what a gallery or a PC over USB sees).</summary>
    public class MediaScannerConnection : Java.Lang.Object
    {
        public interface IOnScanCompletedListener
        {
        }

        /// <summary>The app asks for no report of the scan, and no gallery of the stand-in device sees the index.</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }
}
