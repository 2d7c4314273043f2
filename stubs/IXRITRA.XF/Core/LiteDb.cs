// Stand-in for the maker's LiteDB wrapper (IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb) over the served LiteDB.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LiteDB;

namespace IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb
{
    public partial class GsLiteDatabase : LiteDatabase
    {
        // Empty strings stay empty strings (the app's data classes compare and set them as "").
        public GsLiteDatabase(ConnectionString verbindung) : base(verbindung, new BsonMapper { EmptyStringToNull = false })
        {
            DatabasePath = verbindung.Filename;
            FileStorage = new GsDateiSpeicher(base.FileStorage);
        }

        public string DatabasePath { get; }

        public new GsDateiSpeicher FileStorage { get; }

        public void Close() => Dispose();
    }

    /// <summary>Files kept in the database, addressed by name; a folder is a name prefix with '/'.</summary>
    public class GsDateiSpeicher
    {
        readonly ILiteStorage<string> speicher;

        internal GsDateiSpeicher(ILiteStorage<string> speicher) => this.speicher = speicher;

        public void Upload(string name, byte[] daten)
        {
            using var strom = new MemoryStream(daten);
            speicher.Upload(name, name, strom);
        }

        public IEnumerable<GsDatei> GetFiles(string ordner)
        {
            string präfix = string.IsNullOrEmpty(ordner) ? "" : ordner.Trim('/') + "/";
            return speicher.FindAll().Where(d => d.Id.StartsWith(präfix)).Select(d => new GsDatei(d)).ToList();
        }
    }

    public class GsDatei
    {
        readonly LiteFileInfo<string> info;

        internal GsDatei(LiteFileInfo<string> info) => this.info = info;

        public string FullName => "/" + info.Id;

        public byte[] ToArray()
        {
            using var strom = new MemoryStream();
            info.CopyTo(strom);
            return strom.ToArray();
        }
    }
}
