/*
 * Lists the entries of a folder as DORRENIX_DokEx objects, either one level deep with an optional
 * parent-folder entry, or as a tree whose folder entries hold their children in Einträge. Both
 * listers drop entries ending in .info, index.idx or .lnk. Each remaining path goes through the
 * path constructor, which reads the name, the creation time and, for files, the size. Folders sort
 * before files, then entries sort by creation time, then by name. Any exception during a listing
 * yields an empty list instead of propagating. DORRENIX_DokEx_Upload pairs a path with raw bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_DokEx
{
    [Serializable]
    [DataContract]
    public class DORRENIX_DokEx
    {
        /// <summary>
        /// Declared order matters: Ordner sorts before Datei in the listers' OrderBy(x =&gt;
        /// x.Typ).
        /// </summary>
        public enum SystemEntry
        {
            Ordner,
            Datei
        }

        public override string ToString()
        {
            return Pfad;
        }

        #region Members

        [DataMember]
        public string Pfad { get; set; }
        [DataMember]
        public SystemEntry Typ { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public long Größe { get; set; }
        [DataMember]
        public DateTime Dt { get; set; }
        /// <summary>
        /// Display form of Dt with a two-digit year and four spaces before the time; it is
        /// read-only and not a data member.
        /// </summary>
        public string Datum { get => Dt.ToString("dd.MM.yy    HH:mm"); }
        public static List<DORRENIX_DokEx> getDokExEinträge(string Ordner, bool mitZurückOrdner = false)
        {
            try
            {
                List<DORRENIX_DokEx> einträge = new List<DORRENIX_DokEx>();
                foreach (var item in Directory.EnumerateFileSystemEntries(Ordner))
                {
                    // The checks run on the lower-cased full path, so "Index.IDX" or "x.LNK" are
                    // skipped too.
                    if (!item.ToLower().EndsWith(".info")
                        & !item.ToLower().EndsWith("index.idx")
                        & !item.ToLower().EndsWith(".lnk"))
                    {
                        einträge.Add(new DORRENIX_DokEx(item));
                    }
                }

                List<DORRENIX_DokEx> sortiert = einträge.OrderBy(x => x.Typ).ThenBy(x => x.Dt).ThenBy(x => x.Name).ToList();

                if (mitZurückOrdner)
                {
                    // A trailing separator is stripped first because GetDirectoryName of "C:\A\B\"
                    // returns "C:\A\B" itself, whereas for "C:\A\B" it returns the parent "C:\A".
                    if (Ordner.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        Ordner = Ordner.Remove(Ordner.Length - 1, 1);
                    }
                    Ordner = Path.GetDirectoryName(Ordner);
                    // The parent entry is inserted at index 0 after sorting, so it stays first;
                    // its Name becomes "..." while Pfad keeps the real parent path.
                    sortiert.Insert(0, new DORRENIX_DokEx(Ordner));
                    sortiert[0].Name = "...";
                }
                return sortiert;
            }
            catch (Exception)
            {
                // A missing or inaccessible folder ends here too, so callers can't tell an error
                // from an empty folder.
                return new List<DORRENIX_DokEx>();
            }
        }

        public static List<DORRENIX_DokEx> getDokExEinträgeRekursiv(string Ordner)
        {
            try
            {
                List<DORRENIX_DokEx> einträge = new List<DORRENIX_DokEx>();
                foreach (var item in Directory.EnumerateFileSystemEntries(Ordner))
                {
                    // Besides the filters of getDokExEinträge, names starting with "~" are skipped
                    // here.
                    if (!item.ToLower().EndsWith(".info")
                        & !item.ToLower().EndsWith("index.idx")
                        & !item.ToLower().EndsWith(".lnk")
                        & !Path.GetFileName(item).StartsWith("~"))
                    {
                        einträge.Add(new DORRENIX_DokEx(item));
                    }
                }

                List<DORRENIX_DokEx> sortiert = einträge.OrderBy(x => x.Typ).ThenBy(x => x.Dt).ThenBy(x => x.Name).ToList();

                foreach (var eintrag in sortiert)
                {
                    if (eintrag.Typ == SystemEntry.Ordner)
                    {
                        // Each folder entry is filled by a recursive call, and that call catches
                        // its own exceptions. A failing subfolder therefore only leaves its own
                        // Einträge empty, and the rest of the tree is kept.
                        eintrag.Einträge.AddRange(getDokExEinträgeRekursiv(eintrag.Pfad));
                    }
                }

                return sortiert;
            }
            catch (Exception)
            {
                return new List<DORRENIX_DokEx>();
            }
        }

        /// <summary>
        /// Children of a folder, filled only by getDokExEinträgeRekursiv; it stays empty for files
        /// and for entries from getDokExEinträge.
        /// </summary>
        [DataMember]
        public List<DORRENIX_DokEx> Einträge { get; set; } = new List<DORRENIX_DokEx>();




        public DORRENIX_DokEx()
        {

        }

        /// <summary>
        /// Any path that isn't an existing directory is treated as a file, so Größe comes from
        /// FileInfo.Length, which throws for a path that doesn't exist; folders keep Größe 0.
        /// </summary>
        public DORRENIX_DokEx(string Pfad)
        {
            this.Pfad = Pfad;
            FileInfo fi = new FileInfo(Pfad);
            if (Directory.Exists(Pfad))
            {
                Name = Path.GetFileName(Pfad);
                Dt = fi.CreationTime;
                Typ = SystemEntry.Ordner;
            }
            else
            {
                Name = Path.GetFileName(Pfad);
                Größe = fi.Length;
                Dt = fi.CreationTime;
                Typ = SystemEntry.Datei;
            }
        }

        /// <summary>
        /// Divides Größe by 1024 until it is below 1024 or the unit reaches TB, then formats with
        /// up to two decimals. For example, 1536 gives 1.5 KB, 5000000 gives about 4.77 MB and a
        /// folder's 0 gives 0 B. The decimal separator follows the current culture.
        /// </summary>
        public string GrößeInKB
        {
            get
            {
                string[] sizes = { "B", "KB", "MB", "GB", "TB" };
                double len = Größe;
                int order = 0;
                while (len >= 1024 && order < sizes.Length - 1)
                {
                    order++;
                    len = len / 1024;
                }

                // Adjust the format string to your preferences. For example "{0:0.#}{1}" would
                // show a single decimal place, and no space.
                return String.Format("{0:0.##} {1}", len, sizes[order]);
            }
        }

        #endregion

    }

    /// <summary>
    /// Transfer object pairing a path with the file's bytes; neither constructor checks its
    /// arguments.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DORRENIX_DokEx_Upload
    {
        #region Members

        [DataMember]
        public string Pfad { get; set; }
        [DataMember]
        public byte[] Data { get; set; }


        #endregion
        #region Ctors
        public DORRENIX_DokEx_Upload() { }

        public DORRENIX_DokEx_Upload(string Pfad, byte[] Daten)
        {
            this.Pfad = Pfad;
            Data = Daten;
        }
        #endregion
    }
}
