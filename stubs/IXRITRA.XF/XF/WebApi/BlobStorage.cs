// Stand-in for the maker's IXRITRA.Funktionen.WebApi.BlobStorage (IXRITRA library): one object kept as a blob
// in the maker's cloud storage. The stand-in keeps the blobs in the folder BlobStorage/ of the device storage:
// <container>/<name>.json.gz, the object as JSON, gzip-packed at the level the caller gives.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace IXRITRA.Funktionen.WebApi.BlobStorage
{
    public class BlobStorage<T> : IDisposable
    {
        private readonly string _datei;

        /// <param name="container">Der Ablageort (Container) des Blobs.</param>
        /// <param name="name">Der Name des Blobs im Container.</param>
        public BlobStorage(string container, string name)
        {
            if (string.IsNullOrWhiteSpace(container))
                throw new ArgumentException("Kein Container angegeben.", nameof(container));
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("Kein Name angegeben.", nameof(name));
            string ordner = Path.Combine(Gerätespeicher.Ordner("BlobStorage"), Sicher(container));
            _datei = Path.Combine(ordner, Sicher(name) + ".json.gz");
        }

        /// <summary>true, wenn der Blob existiert.</summary>
        public Task<bool> ExistsAsync()
        {
            return Task.FromResult(File.Exists(_datei));
        }

        /// <summary>Speichert das Objekt als Blob (ersetzt einen vorhandenen).</summary>
        public async Task UploadAsync(T objekt, CompressionLevel kompression)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(objekt));
            Directory.CreateDirectory(Path.GetDirectoryName(_datei));
            string temp = _datei + ".tmp";
            using (FileStream datei = new FileStream(temp, FileMode.Create, FileAccess.Write))
            using (GZipStream gz = new GZipStream(datei, kompression))
                await gz.WriteAsync(json, 0, json.Length);
            File.Move(temp, _datei, true);
        }

        /// <summary>Liest den Blob; default, wenn es ihn nicht gibt.</summary>
        public async Task<T> DownloadAsync()
        {
            if (!File.Exists(_datei))
                return default;
            using (FileStream datei = new FileStream(_datei, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (GZipStream gz = new GZipStream(datei, CompressionMode.Decompress))
            using (StreamReader leser = new StreamReader(gz, Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(await leser.ReadToEndAsync());
        }

        public void Dispose()
        {
        }

        private static string Sicher(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
