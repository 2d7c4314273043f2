/*
 * Converts points between Gauß-Krüger on the Bessel ellipsoid, UTM on WGS84 and geographic
 * degrees. On the Gauß-Krüger/UTM paths it applies a bilinear grid shift worked in arc-seconds.
 * Results are written back into the passed GEO8_Koordinate objects. Y holds the easting or
 * latitude and X the northing or longitude. The UTM zone and Gauß-Krüger strip are instance state
 * read by the transforms; a value of 0 lets some methods derive it from the coordinate and store
 * it, and KoorTrafoPririlorNet sets both before each chain of calls. Grid tables are read on first
 * use into a static cache shared by all instances, and points outside the grid are reported by
 * appending to Meldung.
 */
using System;
using System.Collections.Generic;

namespace JallaTia.Data;

public class NTv2Trafo
{
    public enum Koordinatensystem
    {
        ETRS,
        GaußKrüger,
        Geogr,
    }

    public enum UnterstuetzteGitterTabellen
    {
        Deutschland = 0,

        Thueringen = 1,

        Hessen = 2,

        BETA2007 = 3,
    }

    private string _ParameterPfad;
    /// <summary>
    /// Static although set through the instance property GitterTabelle, so choosing a table on one
    /// instance changes it for every instance; the default is Deutschland (0).
    /// </summary>
    private static UnterstuetzteGitterTabellen _GitterTabelle;
    /// <summary>
    /// True only while GitterTabellenReader.Read runs; meanwhile GetAktuelleGitterTabelle returns
    /// null, so a transform started from a load event handler returns without converting anything.
    /// </summary>
    private static bool LoadGitterTabelle = false;
    /// <summary>
    /// Keyed by table kind and shared by all instances; once an entry is added it is reused for
    /// every later call.
    /// </summary>
    private static Dictionary<UnterstuetzteGitterTabellen, GitterTabelle> _GitterTabellen = new Dictionary<UnterstuetzteGitterTabellen, GitterTabelle>();
    /// <summary>
    /// A value of 0 makes TransformGEOgrafToUTM and TransformUTMToGEOgraf derive the zone from the
    /// coordinate and keep it for later points and calls.
    /// </summary>
    private int _UTMZone = 32;
    /// <summary>
    /// The central meridian is 3 times the strip (2 gives 6°). A value of 0 is derived from the
    /// easting's first digit by TransformGKToGEOgraf, and by GaussGeogr inside TransformGKToUTM,
    /// which writes it back through ref.
    /// </summary>
    private int _GKStreifen = 2;
    /// <summary>
    /// The transforms only ever append to this text across calls, so it grows until the caller
    /// resets it through Meldung.
    /// </summary>
    private string _Meldung = string.Empty;

    public NTv2Trafo(string ParameterPfad)
    {
        _ParameterPfad = ParameterPfad;
    }

    public UnterstuetzteGitterTabellen GitterTabelle {  get => _GitterTabelle; set => _GitterTabelle = value; }
    public int UTMZone {  get => _UTMZone; set => _UTMZone = value; }
    public int GKStreifen {  get => _GKStreifen; set=> _GKStreifen = value; }

    public void TransformGKToUTM( params GEO8_Koordinate[] Koordinaten)
    {
        // When this gives null the points are left unchanged.
        GitterTabelle aktuelleGitterTabelle = GetAktuelleGitterTabelle();
        if (aktuelleGitterTabelle == null)
        {
            return;
        }

        UTMUmrechner umrechner = new UTMUmrechner();
        foreach (GEO8_Koordinate koordinate in Koordinaten)
        {
            // The converter is reused and switched to WGS84 further down, so Bessel must be
            // selected again for every point.
            umrechner.Bessel();
            double rechtswert = 0.0;
            double hochwert = 0.0;
            // Inverse Gauß-Krüger on Bessel with Y as Rechtswert and X as Hochwert; the variable
            // rechtswert receives the longitude and hochwert the latitude, both in degrees.
            umrechner.GaussGeogr(koordinate.Y, koordinate.X, ref rechtswert, ref hochwert, ref _GKStreifen);
            hochwert *= 3600.0;
            // The grid works in arc-seconds with longitude positive to the west, hence the sign
            // flip; e.g. 9.5° becomes -34200.
            rechtswert = ((rechtswert * 3600.0) * -1.0);
            // True means the point lies outside the table; it keeps its Gauß-Krüger values and
            // only the message is added.
            if (BerechneShift(ref rechtswert, ref hochwert, aktuelleGitterTabelle))
            {
                _Meldung = _Meldung + "Koordinate: " + koordinate.Y.ToString() + " " + koordinate.X.ToString() + " " + koordinate.Z.ToString() + " wird nicht von der Gitter Tabelle unterstützt! ";
                continue;
            }
            // Back to degrees and east-positive longitude before the WGS84 projection.
            hochwert /= 3600.0;
            rechtswert /= 3600.0;
            rechtswert *= -1.0;
            umrechner.WGS84();
            double yOut = koordinate.X;
            double xOut = koordinate.Y;
            // yOut receives the easting and xOut the northing; the easting carries no zone prefix,
            // which KoorTrafoPririlorNet adds afterwards.
            umrechner.LatLonToUTMXY(hochwert, rechtswert, _UTMZone, ref yOut, ref xOut);
            koordinate.X = xOut;
            koordinate.Y = yOut;
        }
    }

    /// <summary>
    /// Expects Y as latitude and X as longitude in degrees. A zone of 0 is chosen from X once (32 up
    /// to 12°, else 33), then kept for all later points.
    /// </summary>
    public void TransformGEOgrafToUTM(params GEO8_Koordinate[] Koordinaten)
    {
        UTMUmrechner umrechner = new UTMUmrechner();
        double yout = 0.0;
        double xOut = 0.0;
        foreach (GEO8_Koordinate koordinate in Koordinaten)
        {
            double y = koordinate.Y;
            double x = koordinate.X;
            if (UTMZone == 0)
            {
                if (x <= 12.0)
                {
                    UTMZone = 32;
                }
                else
                {
                    UTMZone = 33;
                }
            }

            umrechner.WGS84();
            // No grid shift on this path; xOut gets the easting without zone prefix, stored in Y,
            // and yout the northing, stored in X.
            umrechner.LatLonToUTMXY(y, x, _UTMZone, ref xOut, ref yout);
            koordinate.Y = xOut;
            koordinate.X = yout;
        }
    }

    /// <summary>
    /// Dispatches through independent if blocks; a pair none of them handles, such as ETRS to ETRS,
    /// leaves YZiel and Xziel as passed in. ETRS and Gauß-Krüger inputs take Ystart as the prefixed
    /// easting and Xstart as the northing. Geographic input takes Ystart as longitude and Xstart as
    /// latitude.
    /// </summary>
    public void KoorTrafoPririlorNet(double Ystart, double Xstart, Koordinatensystem Startsystem, Koordinatensystem Zielsystem, ref double YZiel, ref double Xziel)
    {
        try
        {
            if (Startsystem == Koordinatensystem.ETRS & Zielsystem == Koordinatensystem.GaußKrüger)
            {
                GEO8_Koordinate utmKoordinate = new GEO8_Koordinate();
                utmKoordinate.Y = Ystart;
                utmKoordinate.X = Xstart;
                // The clone is converted to geographic only to learn the longitude for picking the
                // strip; the original keeps its UTM values for the shifted conversion.
                GEO8_Koordinate geografKoordinate = utmKoordinate.Clone();
                // E.g. 32512345 gives zone 32, a nonzero zone that also lets UTMXYToLatLon drop
                // the prefix.
                _UTMZone = UTMZoneErmittelnAusRW(utmKoordinate.Y);
                TransformUTMToGEOgraf(geografKoordinate);
                // After TransformUTMToGEOgraf the clone's X holds the longitude, e.g. 8.2 gives
                // strip 3.
                _GKStreifen = GKStreifenErmittelnAusBreite(geografKoordinate.X);
                TransformUTMToGK(utmKoordinate);
                YZiel = utmKoordinate.Y;
                Xziel = utmKoordinate.X;
            }

            if (Startsystem == Koordinatensystem.GaußKrüger & Zielsystem == Koordinatensystem.ETRS)
            {
                GEO8_Koordinate gkKoordinate = new GEO8_Koordinate();
                gkKoordinate.Y = Ystart;
                gkKoordinate.X = Xstart;
                // The Bessel geographic position of the clone serves only to choose the UTM zone
                // from its longitude.
                GEO8_Koordinate geografKoordinate = gkKoordinate.Clone();
                // E.g. 3512345 gives strip 3.
                _GKStreifen = GKStreifenErmittelnAusRW(gkKoordinate.Y);
                TransformGKToGEOgraf(geografKoordinate);
                _UTMZone = UTMZoneErmittelnAusBreite(geografKoordinate.X);
                TransformGKToUTM(gkKoordinate);
                // TransformGKToUTM returns the easting without zone, so the prefix is added here,
                // e.g. 512345 in zone 32 becomes 32512345.
                YZiel = gkKoordinate.Y + _UTMZone * 1000000;
                Xziel = gkKoordinate.X;
            }

            if (Zielsystem == Koordinatensystem.Geogr)
            {
                GEO8_Koordinate zielKoordinate = new GEO8_Koordinate();
                zielKoordinate.Y = Ystart;
                zielKoordinate.X = Xstart;
                // Gauß-Krüger goes through ETRS first, so the grid shift is applied.
                if (Startsystem == Koordinatensystem.GaußKrüger)
                {
                    KoorTrafoPririlorNet(Ystart, Xstart, Startsystem, Koordinatensystem.ETRS, ref YZiel, ref Xziel);
                    zielKoordinate.Y = YZiel;
                    zielKoordinate.X = Xziel;
                }

                if (Startsystem == Koordinatensystem.ETRS | Startsystem == Koordinatensystem.GaußKrüger)
                {
                    // The zone is read from the ETRS easting, which must carry its prefix here.
                    _UTMZone = UTMZoneErmittelnAusRW(zielKoordinate.Y);
                    TransformUTMToGEOgraf(zielKoordinate);
                }

                // Result order: YZiel gets the longitude and Xziel the latitude.
                YZiel = zielKoordinate.X;
                Xziel = zielKoordinate.Y;
            }

            if (Startsystem == Koordinatensystem.Geogr)
            {
                // Ystart is the longitude here; both strip and zone are chosen from it.
                _GKStreifen = GKStreifenErmittelnAusBreite(Ystart);
                _UTMZone = UTMZoneErmittelnAusBreite(Ystart);
                GEO8_Koordinate geoKoordinate = new GEO8_Koordinate();
                geoKoordinate.Y = Xstart;
                geoKoordinate.X = Ystart;
                TransformGEOgrafToUTM(geoKoordinate);
                // The zone prefix gives the easting the same form as the ETRS branch results;
                // TransformUTMToGK below drops it again.
                geoKoordinate.Y += _UTMZone * 1000000;
                // For a UTM target YZiel receives the northing and Xziel the prefixed easting; the
                // Gauß-Krüger branch below overwrites both with Rechtswert and Hochwert.
                YZiel = geoKoordinate.X;
                Xziel = geoKoordinate.Y;
                if (Zielsystem == Koordinatensystem.GaußKrüger)
                {
                    TransformUTMToGK(geoKoordinate);
                    YZiel = geoKoordinate.Y;
                    Xziel = geoKoordinate.X;
                }
            }
        }
        catch
        {
            // Any exception from the chain above makes both outputs 0.
            YZiel = 0.0;
            Xziel = 0.0;
        }
    }

    public void TransformUTMToGK( params GEO8_Koordinate[] Koordinaten)
    {
        GitterTabelle aktuelleGitterTabelle = GetAktuelleGitterTabelle();
        if (aktuelleGitterTabelle == null)
        {
            return;
        }

        foreach (GEO8_Koordinate koordinate in Koordinaten)
        {
            UTMUmrechner umrechner = new UTMUmrechner();
            umrechner.WGS84();
            double lon = 0.0;
            double lat = 0.0;
            // Y is the easting, with or without zone prefix, and X the northing; the result comes
            // back in radians and is turned into degrees just below.
            umrechner.UTMXYToLatLon(koordinate.Y, koordinate.X, _UTMZone, southhemi: false, ref lat, ref lon);
            lat *= UTMUmrechner.cRohGrad;
            lon *= UTMUmrechner.cRohGrad;
            // Arc-seconds with west-positive longitude, as the grid expects.
            lon = ((lon * 3600.0) * -1.0);
            lat *= 3600.0;
            double qlat = lat;
            double qlon = lon;
            double slon = 0.0;
            double slat = 0.0;
            // Inverts the shift by fixed-point iteration: each pass evaluates the shift at the
            // current estimate and sets the estimate to the ETRS position minus that shift. After
            // four passes the estimate, shifted forward, lands close to the ETRS point.
            for (int j = 0; j <= 3; j++)
            {
                // An out-of-grid estimate appends the message, up to once per pass, and keeps the
                // current estimate, so the conversion below still runs for this point.
                if (BerechneShift(ref qlon, ref qlat, aktuelleGitterTabelle, ref slon, ref slat))
                {
                    _Meldung = _Meldung + "Koordinate: " + koordinate.Y.ToString() + " " + koordinate.X.ToString() + " wird nicht von der Gitter Tabelle unterstützt! ";
                    continue;
                }

                qlat = lat - slat;
                qlon = lon - slon;
            }
            qlat /= 3600.0;
            qlon /= 3600.0;
            qlon *= -1.0;
            umrechner.Bessel();
            double yOut = koordinate.Y;
            double hochwert = koordinate.X;
            // Forward Gauß-Krüger on Bessel with the current strip; the Rechtswert returns with
            // its prefix, e.g. strip 3 adds 3,500,000 to the offset from the central meridian.
            umrechner.GeogrGauss(qlon, qlat, ref _GKStreifen, ref yOut, ref hochwert);
            koordinate.Y = yOut;
            koordinate.X = hochwert;
        }
    }

    /// <summary>
    /// Reads the zone from the digits of the rounded easting. Eight digits give the first two
    /// (32512345 gives 32). Seven digits get a 3 placed before the first digit (2512345 gives 32).
    /// Any other length gives 0.
    /// </summary>
    public int UTMZoneErmittelnAusRW(double RW)
    {
        string text = Convert.ToInt64(RW).ToString();
        int result = 0;
        if (text.Length == 8)
        {
            result = Convert.ToInt32(Math.Round(double.Parse(text.Substring(0, 2))));
        }
        else if (text.Length == 7)
        {
            result = Convert.ToInt32("3" + Math.Round(double.Parse(text.Substring(0, 1))).ToString());
        }

        return result;
    }

    /// <summary>
    /// A 7-digit easting gives its first digit (3512345 gives 3); other lengths give 0.
    /// </summary>
    public int GKStreifenErmittelnAusRW(double RW)
    {
        string text = Convert.ToInt64(RW).ToString();
        if (text.Length == 7)
        {
            return Convert.ToInt32(Math.Round(double.Parse(text.Substring(0, 1))));
        }

        return 0;
    }

    /// <summary>
    /// Picks the strip whose central meridian, 3 times the strip, lies within 1.5° of the value,
    /// covering 4.5° to 16.5°; e.g. 8.2 gives 3 and values outside give 0. Callers pass a longitude
    /// in degrees.
    /// </summary>
    public int GKStreifenErmittelnAusBreite(double Breite)
    {
        if (Breite > 4.5 & Breite <= 7.5)
        {
            return 2;
        }

        if (Breite > 7.5 & Breite <= 10.5)
        {
            return 3;
        }

        if (Breite > 10.5 & Breite <= 13.5)
        {
            return 4;
        }

        if (Breite > 13.5 & Breite < 16.5)
        {
            return 5;
        }

        return 0;
    }

    /// <summary>
    /// Gives zone 32 for values above 5° up to 12° and 33 above 12° up to 18°, else 0; callers pass
    /// a longitude, e.g. 13.4 gives 33.
    /// </summary>
    public int UTMZoneErmittelnAusBreite(double Breite)
    {
        int result = 0;
        if (Breite > 5.0 & Breite <= 12.0)
        {
            result = 32;
        }
        else if (Breite > 12.0 & Breite <= 18.0)
        {
            result = 33;
        }

        return result;
    }

    /// <summary>
    /// Converts UTM on WGS84 to geographic degrees in place, Y latitude and X longitude, with no
    /// grid shift.
    /// </summary>
    public void TransformUTMToGEOgraf( params GEO8_Koordinate[] Koordinaten)
    {
        foreach (GEO8_Koordinate koordinate in Koordinaten)
        {
            UTMUmrechner umrechner = new UTMUmrechner();
            umrechner.WGS84();
            double lon = 0.0;
            double lat = 0.0;
            // With zone 0 the zone comes from the first two digits of the easting and is kept in
            // the field. An easting below 32,000,000 is zeroed instead and the loop stops, leaving
            // later points unchanged.
            if (_UTMZone == 0)
            {
                if (koordinate.Y < 32000000.0)
                {
                    koordinate.Y = 0.0;
                    koordinate.X = 0.0;
                    break;
                }

                _UTMZone = Convert.ToInt32(Funktionen.VB_Val(koordinate.Y.ToString().Substring(0, 2)));
            }

            umrechner.UTMXYToLatLon(koordinate.Y, koordinate.X, _UTMZone, southhemi: false, ref lat, ref lon);
            lat *= UTMUmrechner.cRohGrad;
            lon *= UTMUmrechner.cRohGrad;
            koordinate.Y = lat;
            koordinate.X = lon;
        }
    }

    /// <summary>
    /// Converts Gauß-Krüger on Bessel to Bessel geographic degrees in place, Y latitude and X
    /// longitude, with no grid shift. Yet it returns with points unchanged when
    /// GetAktuelleGitterTabelle gives null, and its call loads the table if needed.
    /// </summary>
    public void TransformGKToGEOgraf( params  GEO8_Koordinate[] Koordinaten)
    {
        if (GetAktuelleGitterTabelle() == null)
        {
            return;
        }

        foreach (GEO8_Koordinate koordinate in Koordinaten)
        {
            UTMUmrechner umrechner = new UTMUmrechner();
            umrechner.Bessel();
            double lon = 0.0;
            double lat = 0.0;
            // Strip 0 is taken from the Rechtswert's first digit; a value below 999,999 is zeroed
            // instead and the loop stops.
            if (GKStreifen == 0)
            {
                if (koordinate.Y < 999999.0)
                {
                    koordinate.Y = 0.0;
                    koordinate.X = 0.0;
                    break;
                }

                _GKStreifen = Convert.ToInt32(Funktionen.VB_Val(koordinate.Y.ToString().Substring(0, 1)));
            }

            // Removing the strip prefix leaves the 500,000 offset, which GKXYToLatLon removes;
            // e.g. 3512345 in strip 3 becomes 512345.
            koordinate.Y -= _GKStreifen * 1000000;
            umrechner.GKXYToLatLon(koordinate.Y, koordinate.X, _GKStreifen, southhemi: false, ref lat, ref lon);
            lat *= UTMUmrechner.cRohGrad;
            lon *= UTMUmrechner.cRohGrad;
            koordinate.Y = lat;
            koordinate.X = lon;
        }
    }

    /// <summary>
    /// Overload for callers that need only the shifted position.
    /// </summary>
    private bool BerechneShift( ref double qlon,  ref double qlat, GitterTabelle aktuelleGitterTabelle)
    {
        double slon = 0.0;
        double slat = 0.0;
        return BerechneShift(ref qlon, ref qlat, aktuelleGitterTabelle, ref slon, ref slat);
    }

    /// <summary>
    /// Returns true without changing anything when the point lies outside the table bounds.
    /// Otherwise it adds the interpolated Wert1 to qlat and Wert2 to qlon, returns false and
    /// reports the applied shifts in slat and slon.
    /// </summary>
    private bool BerechneShift( ref double qlon,  ref double qlat, GitterTabelle aktuelleGitterTabelle, ref double slon, ref double slat)
    {
        if (qlon < aktuelleGitterTabelle.E_LONG || qlon > aktuelleGitterTabelle.W_LONG || qlat < aktuelleGitterTabelle.S_LAT || qlat > aktuelleGitterTabelle.N_LAT)
        {
            return true;
        }

        double lonPosition = (qlon - aktuelleGitterTabelle.E_LONG) / aktuelleGitterTabelle.LONG_INC;
        double latPosition = (qlat - aktuelleGitterTabelle.S_LAT) / aktuelleGitterTabelle.LAT_INC;
        double spalte = Math.Floor(lonPosition);
        double zeile = Math.Floor(latPosition);
        // Nodes per row; adding 0.5 rounds and adding 1 counts both edges, e.g. bounds 0 to 3000
        // with step 600 give 6 columns.
        double spaltenAnzahl = Math.Floor((aktuelleGitterTabelle.W_LONG - aktuelleGitterTabelle.E_LONG) / aktuelleGitterTabelle.LONG_INC + 0.5 + 1.0);
        // Nodes are stored row by row from the south edge, each row starting at E_LONG. With 6
        // columns, row 2 and column 1 give index 13; its neighbours are 14 to the west, 19 to the
        // north and 20 diagonally.
        double index1 = zeile * spaltenAnzahl + spalte;
        double index2 = index1 + 1.0;
        double index3 = index1 + spaltenAnzahl;
        double index4 = index3 + 1.0;
        // The fractions inside the cell weight the four nodes; e.g. lonPosition 1.5 gives column 1
        // with weight 0.5 on each side.
        double lonAnteil = lonPosition - Math.Floor(lonPosition);
        double latAnteil = latPosition - Math.Floor(latPosition);
        slat = (1.0 - lonAnteil) * (1.0 - latAnteil) * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index1)].Wert1 + lonAnteil * (1.0 - latAnteil) * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index2)].Wert1 + (1.0 - lonAnteil) * latAnteil * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index3)].Wert1 + lonAnteil * latAnteil * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index4)].Wert1;
        qlat += slat;
        slon = (1.0 - lonAnteil) * (1.0 - latAnteil) * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index1)].Wert2 + lonAnteil * (1.0 - latAnteil) * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index2)].Wert2 + (1.0 - lonAnteil) * latAnteil * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index3)].Wert2 + lonAnteil * latAnteil * aktuelleGitterTabelle.Saetze[Convert.ToInt32(index4)].Wert2;
        qlon += slon;
        return false;
    }

    /// <summary>
    /// Returns the cached table for the current selection, reading it on first use with the start
    /// and end events raised around the read; returns null while a read is already running.
    /// </summary>
    private GitterTabelle GetAktuelleGitterTabelle()
    {
        if (LoadGitterTabelle)
        {
            return null;
        }

        if (!_GitterTabellen.ContainsKey(_GitterTabelle))
        {
            LoadGitterTabelle = true;
            StartGitterTabellenLoad?.Invoke(this, new GitterTabellenLoadEventArgs(GitterTabelle));
            GitterTabelle gitterTabelle = GitterTabellenReader.Read(_GitterTabelle, _ParameterPfad);
            EndeGitterTabellenLoad?.Invoke(this, new GitterTabellenLoadEventArgs(GitterTabelle));
            _GitterTabellen.Add(_GitterTabelle, gitterTabelle);
            LoadGitterTabelle = false;
        }

        return _GitterTabellen[_GitterTabelle];
    }

    /// <summary>
    /// Raised just before a table is read from the parameter path; the argument names the selected
    /// table.
    /// </summary>
    public event EventHandler<GitterTabellenLoadEventArgs> StartGitterTabellenLoad;

    /// <summary>
    /// Raised after the read returns and before the table is cached.
    /// </summary>
    public event EventHandler<GitterTabellenLoadEventArgs> EndeGitterTabellenLoad;

    public string Meldung {  get => _Meldung; set => _Meldung = value; }
}
