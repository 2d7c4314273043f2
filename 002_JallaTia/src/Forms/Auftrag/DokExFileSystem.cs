/*
 * Exposes one DORRENIX_DokEx entry for display: its name and date pass straight through, its size
 * shows only for files, and an icon name is chosen from its type and file extension. Folders are
 * told apart from files before any extension is looked at, and IstFoto uses the same lower-cased
 * extension test as the image cases of Icon.
 */
using System;
using System.IO;
using System.Linq;
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;

namespace JallaTia.Forms.Auftrag
{
    /// <summary>
    /// Display wrapper over one DORRENIX_DokEx entry; every property reads the wrapped entry live, so
    /// changes to it show on the next read.
    /// </summary>
    public class DokExFileSystem
    {
        private Serilog.ILogger log { get; } = Serilog.Log.ForContext<DokExFileSystem>();

        /// <summary>
        /// The constructor stores this without a null check, and every member dereferences it, so
        /// it must be set before any member is read.
        /// </summary>
        public DORRENIX_DokEx DORRENIX_DokEx;

        public DokExFileSystem(DORRENIX_DokEx itm)
        {
            DORRENIX_DokEx=itm;
        }

        /// <summary>
        /// Path.GetExtension keeps the dot and ToLower folds case, so "Bild.JPG" gives ".jpg" and
        /// true, while a name with no extension gives an empty string and false.
        /// </summary>
        public bool IstFoto()
        {
            switch(Path.GetExtension(DORRENIX_DokEx.Name).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".png":
                case ".tif":
                case ".tiff":
                    return true;
                default: 
                    return false;
            }
        }

        public string Icon { get
            {
                // The folder test runs first, so a folder named "Belege.pdf" still gets a folder
                // icon rather than the PDF one.
                if (DORRENIX_DokEx.Typ==DORRENIX_DokEx.SystemEntry.Ordner)
                {
                    // A folder with at least one entry gets the open-folder icon, and an empty one
                    // gets the closed icon.
                    if (DORRENIX_DokEx.Einträge.Any())
                    {
                        return "folder_open_outline_orange";
                    }
                    else
                    {
                        return "folder_outline_orange";
                    }
                }

                // Only the last extension counts, so "archiv.tar.zip" maps to the zip icon, and a
                // mixed-case ".PDF" matches ".pdf".
                switch (Path.GetExtension(DORRENIX_DokEx.Name).ToLower())
                {
                    case ".txt":
                        return Konstanten.Icons.IconFileTypeTxt;
                    case ".doc":
                        return Konstanten.Icons.IconFileTypeDoc;
                    case ".docx":
                        return Konstanten.Icons.IconFileTypeDocx;
                    case ".odt":
                        return Konstanten.Icons.IconFileTypeOdt;
                    case ".xls":
                        return Konstanten.Icons.IconFileTypeXls;
                    case ".ods":
                        return Konstanten.Icons.IconFileTypeOds;
                    case ".xlsx":
                        return Konstanten.Icons.IconFileTypeXlsx;
                    case ".jpg":
                        return Konstanten.Icons.IconFileTypeJpg;
                    case ".jpeg":
                        return Konstanten.Icons.IconFileTypeJpeg;
                    case ".bmp":
                        return Konstanten.Icons.IconFileTypeBmp;
                    case ".png":
                        return Konstanten.Icons.IconFileTypePng;
                    case ".tif":
                        return Konstanten.Icons.IconFileTypeTif;
                    case ".tiff":
                        return Konstanten.Icons.IconFileTypeTiff;
                    case ".pdf":
                        return Konstanten.Icons.IconFileTypePdf;
                    case ".zip":
                        return Konstanten.Icons.IconFileTypeZip;
                    case ".eml":
                        return Konstanten.Icons.IconFileTypeEml;
                    case ".msg":
                        return Konstanten.Icons.IconFileTypeMsg;
                }

                // Reached for any non-folder whose extension is unlisted or missing.
                return Konstanten.Icons.IconFileTypeUnbekannt;

            }
        }
        public string Name
        {
            get
            {
                return DORRENIX_DokEx.Name;
            }
        }

        /// <summary>
        /// Only Datei entries report GrößeInKB; folders and any other type yield an empty string,
        /// which leaves their size blank.
        /// </summary>
        public string Groeße { get
            {
                if (DORRENIX_DokEx.Typ == DORRENIX_DokEx.SystemEntry.Datei)
                {
                    return DORRENIX_DokEx.GrößeInKB;
                }
                return String.Empty;
            }
        }

        public string Datum
        {
            get
            {
                return DORRENIX_DokEx.Datum;
            }
        }
    }
}
