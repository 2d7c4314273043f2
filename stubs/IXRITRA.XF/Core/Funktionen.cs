// Stand-in for the maker's general functions (IXRITRA.Funktionen): file access check and digit filter.
using System.IO;
using System.Linq;

namespace IXRITRA.Funktionen
{
    public static partial class Dateisystem
    {
        /// <summary>True when the file can be opened (for writing when schreiben is set).</summary>
        public static bool ZugriffVorhanden(string datei, bool schreiben)
        {
            try
            {
                using var strom = File.Open(datei, FileMode.Open, schreiben ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite);
                return true;
            }
            catch (IOException) { return false; }
            catch (System.UnauthorizedAccessException) { return false; }
        }
    }

    public static partial class Funktionen
    {
        /// <summary>Keeps only the digits of text (and a leading '+' when plusErlaubt).</summary>
        public static string ZiffernFilter(string text, bool plusErlaubt)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            string ziffern = new string(text.Where(char.IsDigit).ToArray());
            return plusErlaubt && text.TrimStart().StartsWith("+") ? "+" + ziffern : ziffern;
        }
    }
}
