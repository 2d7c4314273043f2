// Stand-in for the maker's IXRITRA.XF.Funktionen.Kamera (IXRITRA.XF library): taking a photo. The stand-in
// device's camera is the folder Kamera/ of the device storage: the newest picture there is the photo taken.
// It is copied into the app's cache, as the camera app hands its picture over; none there = cancelled.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace IXRITRA.XF.Funktionen
{
    public static class Kamera
    {
        public enum eAuflösung
        {
            WVGA,
            HD,
            Original,
        }

        public enum eJpgQualität
        {
            Gering,
            Hoch,
        }

        /// <summary>Das aufgenommene Foto.</summary>
        public class Foto
        {
            public Foto(string fullPath)
            {
                FullPath = fullPath;
            }

            public string FullPath { get; }
        }

        private static readonly string[] Bildendungen = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".webp" };

        /// <summary>Nimmt ein Foto auf. null, wenn der Benutzer abbricht (kein Bild in der Kamera).</summary>
        public static Task<Foto> FotoAufnehmenAsync(eAuflösung auflösung, eJpgQualität qualität)
        {
            return Task.Run(() =>
            {
                FileInfo neuestes = new DirectoryInfo(Gerätespeicher.Ordner("Kamera"))
                    .GetFiles()
                    .Where(f => Bildendungen.Contains(f.Extension.ToLowerInvariant()))
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .ThenByDescending(f => f.Name, StringComparer.Ordinal)
                    .FirstOrDefault();
                if (neuestes == null)
                    return null;
                string ziel = Path.Combine(FileSystem.CacheDirectory, $"IMG_{DateTime.Now:yyyyMMdd_HHmmssfff}{neuestes.Extension.ToLowerInvariant()}");
                File.Copy(neuestes.FullName, ziel, true);
                return new Foto(ziel);
            });
        }
    }
}
