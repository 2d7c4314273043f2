/*
 * Builds a list of numbered geographic points from text lines, either from a QR code payload with
 * a header or from plain CSV lines. Both parsers split each point on ';' into a number and two
 * coordinate fields, skip entries without exactly three fields and keep only points whose
 * Koordinate passes istOKUndKoordinateVorhanden.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GDO = JallaTia.Data.Datenhaltung;

namespace JallaTia.Klassen
{
    public class GEO8PktListe
    {
        public List<GEO8Punkt> Punkte { get; set; } = new List<GEO8Punkt>();

        public class GEO8Punkt
        {
            public string Punktnummer { get; set; }
            public GDO.Koordinate Koordinate { get; set; }
            /// <summary>
            /// Reads Koordinate directly, so Koordinate must be set before this is read.
            /// </summary>
            public string KoordinatenText { get { return Koordinate.AlsText(); } }
        }

        public static GEO8PktListe FromQrCodeData(string[] Zeilen)
        {
            GEO8PktListe ret = new GEO8PktListe();
            // The tag is upper-cased before comparing and the version must be exactly "1"; any
            // other header returns an empty list. All points are in the third line, separated by
            // '|', and fewer than three lines make the indexing throw.
            if (Zeilen[0].ToUpper() == "GEOPKTLST" && Zeilen[1] == "1")
            {
                foreach (string sLine in Zeilen[2].Split('|'))
                {
                    string[] Zeile = sLine.Split(';');
                    if (Zeile.Length == 3)
                    {
                        GEO8Punkt GPKT = new GEO8Punkt();
                        GPKT.Punktnummer = Zeile[0];
                        // Parsed with '.' as the decimal separator, like FromCsv. The third
                        // field is passed before the second.
                        GPKT.Koordinate = new GDO.Koordinate(GDO.Koordinate.KoordSystem.Geogr, Double.Parse(Zeile[2], CultureInfo.InvariantCulture), Double.Parse(Zeile[1], CultureInfo.InvariantCulture));
                        if (GPKT.Koordinate.istOKUndKoordinateVorhanden())
                            ret.Punkte.Add(GPKT);
                    }
                }
            }
            return ret;
        }

        public static GEO8PktListe FromCsv(string[] Zeilen)
        {
            // en-US also uses '.' as the decimal separator; an unparsable number throws
            // FormatException instead of skipping the line. Unlike the QR path there is no header,
            // and the point number is trimmed.
            CultureInfo ci = new CultureInfo("en-US");
            GEO8PktListe ret = new GEO8PktListe();
            foreach (string sLine in Zeilen)
            {
                string[] Zeile = sLine.Split(';');
                if (Zeile.Length == 3)
                {
                    GEO8Punkt GPKT = new GEO8Punkt();
                    GPKT.Punktnummer = Zeile[0].Trim();
                    GPKT.Koordinate = new GDO.Koordinate(GDO.Koordinate.KoordSystem.Geogr, Double.Parse(Zeile[2], ci), Double.Parse(Zeile[1], ci));
                    if (GPKT.Koordinate.istOKUndKoordinateVorhanden())
                        ret.Punkte.Add(GPKT);
                }
            }
            return ret;
        }
    }
}
