// Stand-in for the maker's IXRITRA.Funktionen.Telefonie (IXRITRA library): preparing a phone number as it is
// written in an address ("+49 (0) 30 / 123-45", "0049 30 12345") for dialling.
namespace IXRITRA.Funktionen
{
    public static class Telefonie
    {
        /// <summary>
        /// Die Nummer zum Wählen: nur Ziffern; mit <paramref name="international"/> bleibt eine Landesvorwahl als
        /// "+" erhalten ("00" wird "+"), und die nach ihr in Klammern geschriebene "(0)" der Ortsvorwahl entfällt.
        /// Ohne wird eine Landesvorwahl nicht beachtet und nur die Ziffern bleiben.
        /// </summary>
        public static string TelefonnummerAufbereiten(string nummer, bool international)
        {
            if (string.IsNullOrWhiteSpace(nummer))
                return string.Empty;

            string text = nummer.Trim();
            if (!international)
                return Funktionen.ZiffernFilter(text, false);

            bool mitLandesvorwahl = text.StartsWith("+") || text.StartsWith("00");
            if (mitLandesvorwahl)
            {
                if (text.StartsWith("00"))
                    text = "+" + text.Substring(2);
                text = text.Replace("(0)", string.Empty);
            }
            return Funktionen.ZiffernFilter(text, true);
        }
    }
}
