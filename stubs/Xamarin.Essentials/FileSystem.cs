// Stand-in for Xamarin.Essentials.FileSystem (Android build: the app's files and cache folders). Both folders
// lie in the device storage (Gerätespeicher): "files" and "cache".
namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory => Gerätespeicher.Ordner("files");

        public static string CacheDirectory => Gerätespeicher.Ordner("cache");
    }
}
