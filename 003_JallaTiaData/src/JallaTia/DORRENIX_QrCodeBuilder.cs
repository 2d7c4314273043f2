namespace JallaTia
{
    /// <summary>
    /// QR-Code Builder gemäß GEORG-QR-Code Standard.
    /// </summary>
    public class DORRENIX_QrCodeBuilder
    {
        /// <summary>
        /// QR-Code Versionen.
        /// Die einzelnen Versionen beinhalten alle Datenblöcke
        /// sind also aufgeteilt wie MICROSOFT OFFICE mit Professional Plus (enthält alles) und Pro (enthält nur Teile).
        /// </summary>
        public enum eDORRENIXVersion
        {
            Vollständig = 0,
            NurAuftragsnummer = 1
        }

        /// <summary>
        /// QR-Code Version
        /// </summary>
        public eDORRENIXVersion Version { get; }

       

   

        /// <summary>
        /// Aktuelle AUFID des Auftrages.
        /// </summary>
        public int AufID { get; set; } = -1;

        /// <summary>
        /// Auftrags-Vorlagen ID aus dem Datenbankfeld VORADFORMATNEUID.
        /// </summary>
        public int VorlagenId { get; set; } = -1;

        /// <summary>
        /// AuftragsnummerIntern des AUftrags
        /// </summary>
        public string AuftragsnummerIntern { get; set; } = string.Empty;

        /// <summary>
        /// laufende Nummer aus AuftagsnummerIntern
        /// </summary>
        public int LaufendeNrDerAuftragsnummer { get; set; } = -1;

        /// <summary>
        /// Auftragsnummer
        /// </summary>
        public int Auftragsnummer { get; set; } = -1;

        /// <summary>
        /// Auftragsartenbezeichnung
        /// </summary>
        public string AuftragsartenBezeichnung { get; set; } = string.Empty;

        /// <summary>
        /// Koordinatentupel des Objektstandortes
        /// </summary>
        public Data.Datenhaltung.Koordinate Koordinate { get; set; }

        public string ObjektInfo1 { get; set; } = string.Empty;
        public string ObjektInfo2 { get; set; } = string.Empty;
        public string Aufinfo1 { get; set; } = string.Empty;

        public string Aufinfo2 { get; set; } = string.Empty;
        public string Aufinfo3 { get; set; } = string.Empty;
        public string Aufinfo4 { get; set; } = string.Empty;
        public string Aufinfo5 { get; set; } = string.Empty;
        public string AdrId { get; set; } = string.Empty;

        public DORRENIX_QrCodeBuilder(eDORRENIXVersion Version)
        {
            this.Version = Version;
        }

        public string GetData()
        {
            // Fields are separated by a bare line feed (char 10), never CR LF, so readers must
            // split on LF alone.
            char rtr = '\n';

            // An enum value outside the two cases falls through and yields an empty string.
            switch (Version)
            {
                case eDORRENIXVersion.Vollständig:
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        // The first two lines are the marker "DORRENIX" and the field count of the
                        // version: 7 for the full form, 6 for the short one.
                        sb.Append("DORRENIX" + rtr);
                        sb.Append("7" + rtr);
                        sb.Append(AufID.ToString() + rtr);
                        sb.Append(VorlagenId.ToString() + rtr);
                        sb.Append(AuftragsnummerIntern + rtr);
                        sb.Append(LaufendeNrDerAuftragsnummer.ToString() + rtr);
                        sb.Append(AuftragsartenBezeichnung + rtr);
                        //Koordinate
                        if (Koordinate.istOKUndKoordinateVorhanden())
                        {                            
                            // The QR text always carries geographic values, whatever system the
                            // stored coordinate uses.
                            Data.Datenhaltung.Koordinate k = Koordinate.ConvertKoordinate(Data.Datenhaltung.Koordinate.KoordSystem.Geogr);
                            // Rounded to four places, with a comma swapped for a dot so the text
                            // does not depend on the culture; e.g. 12,34567 becomes "12.3457".
                            sb.Append(System.Math.Round(k.X, 4).ToString().Replace(",", ".") + ";" + System.Math.Round(k.Y, 4).ToString().Replace(",", ".") + rtr);
                        }
                        else
                            sb.Append(string.Empty + rtr);

                        // ObjektInfo2 is written before ObjektInfo1; readers depend on this order.
                        sb.Append(ObjektInfo2 + rtr);
                        sb.Append(ObjektInfo1 + rtr);
                        sb.Append(Aufinfo1 + rtr);
                        sb.Append(Aufinfo2 + rtr);
                        sb.Append(Aufinfo3 + rtr);
                        sb.Append(Aufinfo4 + rtr);
                        sb.Append(Aufinfo5);

                        // Trim removes trailing line feeds and blanks, so empty trailing Aufinfo
                        // fields vanish from the text, and leading or trailing spaces of the last
                        // non-empty field are lost too.
                        return sb.ToString().Trim();
                    }
                case eDORRENIXVersion.NurAuftragsnummer:
                    {
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        sb.Append("DORRENIX" + rtr);
                        sb.Append("6" + rtr);
                        sb.Append(AufID.ToString() + rtr);
                        sb.Append(VorlagenId.ToString() + rtr);
                        sb.Append(AuftragsnummerIntern + rtr);
                        // The last field has no trailing line feed, and this branch is not
                        // trimmed.
                        sb.Append(LaufendeNrDerAuftragsnummer.ToString());
                        return sb.ToString();
                    }
            }
            return string.Empty;
        }
    }
}
