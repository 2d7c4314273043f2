/*
 * Holds one land parcel of an order: cadastral identifiers, location, area, a coordinate, its land
 * registers and a status. The string constructor splits a dash-separated index into those
 * identifiers. Read-only properties build the display text, the joined owner names of all
 * registers, and a status label and colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract]
    [Serializable()]
    public class DORRENIX_Auftrag_Flurstueck
    {
        //----------------
        //GRUNDSTÜCKSDATEN
        //----------------
        [DataMember]
        public string Land { get; set; } = "";

        [DataMember]
        public string Gemarkung { get; set; } = "";

        [DataMember]
        public string Flur { get; set; } = "";

        [DataMember]
        public string Flurstück { get; set; } = "";

        [DataMember]
        public string Zerlegung { get; set; } = "";

        [DataMember]
        public string Lage { get; set; } = "";

        [DataMember]
        public string Fläche { get; set; } = "";

        [DataMember]
        //In der DB: 03503-001-00103
        public Koordinate Koordinate { get; set; } = new Koordinate(Datenhaltung.Koordinate.KoordSystem.ETRS);

        [DataMember]
        public List<DORRENIX_Flurstueck_Grundbuch> Grundbücher { get; set; } = new List<DORRENIX_Flurstueck_Grundbuch>();

        public DORRENIX_Auftrag_Flurstueck()
        {

        }

        /// <summary>
        /// Parses an index shaped like "03503-001-00103/00002": the Land and Gemarkung part, then
        /// Flur, then Flurstück/Zerlegung. Without a slash in the third part Zerlegung stays empty.
        /// </summary>
        public DORRENIX_Auftrag_Flurstueck(string Flurindex)
        {
            // Needs at least three dash-separated parts, else indexing s[1] or s[2] throws; a null
            // Flurindex throws here.
            var s = Flurindex.Split('-');

            //Wenn Gemarkung 7 Stellen hat und mit %? beginnt
            if (s[0].Length == 7 & (s[0].StartsWith("?") | s[0].StartsWith("%")))
            {
                // Drops the leading marker, so a seven-character part becomes six and is then
                // split like an unmarked one.
                s[0] = s[0].Substring(1, s[0].Length - 1);
            }

            //Wenn Gemarkung 5 Stellen hat und mit %? beginnt
            if (!(s[0].Length == 5 & (s[0].StartsWith("?") | s[0].StartsWith("%"))))
            {
                // Keeps the first two characters, so for "03503" Land becomes "03". A part shorter
                // than two characters makes Remove throw. A five-character part starting with ? or
                // % leaves Land empty.
                Land = s[0].Remove(2, s[0].Length - 2);
            }

            //Wenn Gemarkung 5 Stellen hat und mit %? beginnt
            if (s[0].Length == 5 & (s[0].StartsWith("?") | s[0].StartsWith("%")))
            {
                // For "%1234" Gemarkung becomes "1234".
                Gemarkung = s[0].Remove(0, 1);
            }
            else
            {
                // For "03503" Gemarkung becomes "503" before VB_Val.
                Gemarkung = s[0].Remove(0, 2);
            }

            Gemarkung = Funktionen.VB_Val(Gemarkung);

            Flur = s[1];
            Flur = Funktionen.VB_Val(Flur);

            // Takes the text before the slash, or the whole third part when there is none.
            Flurstück = s[2].Split('/')[0];
            Flurstück = Funktionen.VB_Val(Flurstück);

            // ElementAtOrDefault yields null when the third part has no slash, instead of
            // throwing.
            Zerlegung = s[2].Split('/').ElementAtOrDefault(1);
            Zerlegung = Funktionen.VB_Val(Zerlegung);
        }

        //--------
        // ALKIS
        //---------
        [DataMember]
        //Alkis-Kennzeichen wird bereits im Aufrag-Manager ausgelesen
        public string AlkisKennzeichen { get; set; }

        //--------
        // ANZEIGE
        //---------
        public string GemarkungsAnzeige
        {
            get
            {
                // With Land "03" and Gemarkung "503" this gives "03 503"; an empty Land leaves a
                // leading space.
                return Land + " " + Gemarkung;
            }
        }

        public string Eigentümer
        {
            // Flattens the owners of every register, skips blank names, removes exact duplicates
            // and joins the rest with ", ". Owners A and B in one register plus B in another give
            // "A, B"; no registers give an empty string.
            get
            {
                //Distinct, damit Namen nicht mehrfach in der Liste vorkommen
                //Whereschauen ob ein Name vorhanden ist, sonst leerzeichen
                var Namen = Grundbücher.SelectMany(Buch => Buch.Eigentümer, (Buch, x) => new { Buch, x })
                    .Where(a => !string.IsNullOrWhiteSpace(a.x.Name))
                    .Select(a => a.x.Name).Distinct().ToArray();

                //Rückgabe
                return string.Join(", ", Namen);
            }
        }

        [DataMember]
        public eStatus Status { get; set; }

        public string StatusAnzeige
        {
            get
            {
                // Values outside the enum fall back to "ALT".
                switch (Status)
                {
                    case eStatus.ALT:
                        return "ALT";
                    case eStatus.ANGRENZEND:
                        return "ANGRENZEND";
                    case eStatus.NEU:
                        return "NEU";
                    default:
                        return "ALT";
                }
            }
        }

        public System.Drawing.Color Farbe
        {
            get
            {
                // Unknown values are drawn black like ALT.
                switch (Status)
                {
                    case eStatus.ALT:
                        return System.Drawing.Color.Black;
                    case eStatus.ANGRENZEND:
                        return System.Drawing.Color.Blue;
                    case eStatus.NEU:
                        return System.Drawing.Color.Red;
                    default:
                        return System.Drawing.Color.Black;
                }
            }
        }

        //-------------
        // Stati
        //-------------
        public enum eStatus : int
        {
            /// <summary>
            /// Explicit numbers keep each status tied to its integer regardless of declaration
            /// order.
            /// </summary>
            ALT = 0,
            NEU = 1,
            ANGRENZEND = 2
        }
    }
}
