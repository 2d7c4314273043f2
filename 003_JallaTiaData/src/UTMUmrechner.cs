/*
 * Performs transverse Mercator conversions on a selectable ellipsoid held in sm_a and sm_b, the
 * semi-major and semi-minor axes. WGS84, Hayford and Bessel overwrite both axes, and every
 * conversion reads them. Callers must select the ellipsoid before each call on a reused instance;
 * a new instance starts with the Hayford values. The UTM pair adds the 0.9996 scale factor and
 * 500,000 m false easting around the shared series MapLatLonToXY and MapXYToLatLon. GKXYToLatLon
 * uses the same inverse series with 3° strips and no scale. GeogrGauss and GaussGeogr are
 * self-contained Gauß-Krüger series in degrees with strip-prefixed eastings.
 */
using System;

namespace JallaTia.Data;

public class UTMUmrechner
{
    public const double UTMScaleFactor = 0.9996;

    /// <summary>
    /// Degrees per radian (180/π): dividing gives radians, multiplying gives degrees.
    /// </summary>
    internal const double cRohGrad = 57.29577951308232;

    /// <summary>
    /// The default axes equal the Hayford values.
    /// </summary>
    public double sm_a = 6378388.0;

    public double sm_b = 6356911.9461279465;

    public void WGS84()
    {
        sm_a = 6378137.0;
        sm_b = 6356752.314245179;
    }

    public void Hayford()
    {
        sm_a = 6378388.0;
        sm_b = 6356911.9461279465;
    }

    public void Bessel()
    {
        sm_a = 6377397.155;
        sm_b = 6356078.962821751;
    }

    private double DegToRad(double deg)
    {
        return deg / 180.0 * Math.PI;
    }

    private double RadToDeg(double Rad)
    {
        return Rad / Math.PI * 180.0;
    }

    /// <summary>
    /// Meridian arc length in metres from the equator to latitude phi in radians, as a series in n
    /// = (a-b)/(a+b).
    /// </summary>
    private double ArcLengthOfMeridian(double phi)
    {
        double n = (sm_a - sm_b) / (sm_a + sm_b);
        double alpha = (sm_a + sm_b) / 2.0 * (1.0 + Math.Pow(n, 2.0) / 4.0 + Math.Pow(n, 4.0) / 64.0);
        double beta = -3.0 * n / 2.0 + 9.0 * Math.Pow(n, 3.0) / 16.0 + -3.0 * Math.Pow(n, 5.0) / 32.0;
        double gamma = 15.0 * Math.Pow(n, 2.0) / 16.0 + -15.0 * Math.Pow(n, 4.0) / 32.0;
        double delta = -35.0 * Math.Pow(n, 3.0) / 48.0 + 105.0 * Math.Pow(n, 5.0) / 256.0;
        double epsilon = 315.0 * Math.Pow(n, 4.0) / 512.0;
        return alpha * (phi + beta * Math.Sin(2.0 * phi) + gamma * Math.Sin(4.0 * phi) + delta * Math.Sin(6.0 * phi) + epsilon * Math.Sin(8.0 * phi));
    }

    /// <summary>
    /// Zones are 6° wide starting at 180° west: zone 32 gives 9° and zone 33 gives 15°, returned in
    /// radians.
    /// </summary>
    private double UTMCentralMeridian(double zone)
    {
        double meridian = -183.0 + zone * 6.0;
        return DegToRad(meridian);
    }

    /// <summary>
    /// Inverse of ArcLengthOfMeridian: the latitude in radians whose meridian arc equals y metres.
    /// </summary>
    private double FootpointLatitude(double y)
    {
        double n = (sm_a - sm_b) / (sm_a + sm_b);
        double alpha = (sm_a + sm_b) / 2.0 * (1.0 + Math.Pow(n, 2.0) / 4.0 + Math.Pow(n, 4.0) / 64.0);
        double yStrich = y / alpha;
        double beta = 3.0 * n / 2.0 + -27.0 * Math.Pow(n, 3.0) / 32.0 + 269.0 * Math.Pow(n, 5.0) / 512.0;
        double gamma = 21.0 * Math.Pow(n, 2.0) / 16.0 + -55.0 * Math.Pow(n, 4.0) / 32.0;
        double delta = 151.0 * Math.Pow(n, 3.0) / 96.0 + -417.0 * Math.Pow(n, 5.0) / 128.0;
        double epsilon = 1097.0 * Math.Pow(n, 4.0) / 512.0;
        return yStrich + beta * Math.Sin(2.0 * yStrich) + gamma * Math.Sin(4.0 * yStrich) + delta * Math.Sin(6.0 * yStrich) + epsilon * Math.Sin(8.0 * yStrich);
    }

    /// <summary>
    /// Unscaled series: xOut is the distance east of lambda0 and yout the northing from the
    /// equator, both in metres, for phi and lambda in radians.
    /// </summary>
    private void MapLatLonToXY(double phi, double lambda, double lambda0, ref double xOut, ref double yout)
    {
        // nu2 is the second eccentricity squared times cos² phi, and querRadius is the
        // prime-vertical radius of curvature.
        double nu2 = (Math.Pow(sm_a, 2.0) - Math.Pow(sm_b, 2.0)) / Math.Pow(sm_b, 2.0) * Math.Pow(Math.Cos(phi), 2.0);
        double querRadius = Math.Pow(sm_a, 2.0) / (sm_b * Math.Sqrt(1.0 + nu2));
        double t = Math.Tan(phi);
        double t2 = t * t;
        double l = lambda - lambda0;
        double l3coef = 1.0 - t2 + nu2;
        double l4coef = 5.0 - t2 + 9.0 * nu2 + 4.0 * (nu2 * nu2);
        double l5coef = 5.0 - 18.0 * t2 + t2 * t2 + 14.0 * nu2 - 58.0 * t2 * nu2;
        double l6coef = 61.0 - 58.0 * t2 + t2 * t2 + 270.0 * nu2 - 330.0 * t2 * nu2;
        double l7coef = 61.0 - 479.0 * t2 + 179.0 * (t2 * t2) - t2 * t2 * t2;
        double l8coef = 1385.0 - 3111.0 * t2 + 543.0 * (t2 * t2) - t2 * t2 * t2;
        xOut = querRadius * Math.Cos(phi) * l + querRadius / 6.0 * Math.Pow(Math.Cos(phi), 3.0) * l3coef * Math.Pow(l, 3.0) + querRadius / 120.0 * Math.Pow(Math.Cos(phi), 5.0) * l5coef * Math.Pow(l, 5.0) + querRadius / 5040.0 * Math.Pow(Math.Cos(phi), 7.0) * l7coef * Math.Pow(l, 7.0);
        yout = ArcLengthOfMeridian(phi) + t / 2.0 * querRadius * Math.Pow(Math.Cos(phi), 2.0) * Math.Pow(l, 2.0) + t / 24.0 * querRadius * Math.Pow(Math.Cos(phi), 4.0) * l4coef * Math.Pow(l, 4.0) + t / 720.0 * querRadius * Math.Pow(Math.Cos(phi), 6.0) * l6coef * Math.Pow(l, 6.0) + t / 40320.0 * querRadius * Math.Pow(Math.Cos(phi), 8.0) * l8coef * Math.Pow(l, 8.0);
    }

    /// <summary>
    /// Inverse of MapLatLonToXY: x is the unscaled distance from lambda0 and y the unscaled
    /// northing; Lat and Lon come back in radians.
    /// </summary>
    private void MapXYToLatLon(double x, double y, double lambda0, ref double Lat, ref double Lon)
    {
        double philambda = FootpointLatitude(y);
        double ep2 = (Math.Pow(sm_a, 2.0) - Math.Pow(sm_b, 2.0)) / Math.Pow(sm_b, 2.0);
        double cf = Math.Cos(philambda);
        double nuf2 = ep2 * Math.Pow(cf, 2.0);
        double nf = Math.Pow(sm_a, 2.0) / (sm_b * Math.Sqrt(1.0 + nuf2));
        // nfpow is raised to the next power of nf before each following coefficient, up to the
        // eighth power.
        double nfpow = nf;
        double tf = Math.Tan(philambda);
        double tf2 = tf * tf;
        double tf4 = tf2 * tf2;
        double x1frac = 1.0 / (nfpow * cf);
        nfpow *= nf;
        double x2frac = tf / (2.0 * nfpow);
        nfpow *= nf;
        double x3frac = 1.0 / (6.0 * nfpow * cf);
        nfpow *= nf;
        double x4frac = tf / (24.0 * nfpow);
        nfpow *= nf;
        double x5frac = 1.0 / (120.0 * nfpow * cf);
        nfpow *= nf;
        double x6frac = tf / (720.0 * nfpow);
        nfpow *= nf;
        double x7frac = 1.0 / (5040.0 * nfpow * cf);
        nfpow *= nf;
        double x8frac = tf / (40320.0 * nfpow);
        double x2poly = -1.0 - nuf2;
        double x3poly = -1.0 - 2.0 * tf2 - nuf2;
        double x4poly = 5.0 + 3.0 * tf2 + 6.0 * nuf2 - 6.0 * tf2 * nuf2 - 3.0 * (nuf2 * nuf2) - 9.0 * tf2 * (nuf2 * nuf2);
        double x5poly = 5.0 + 28.0 * tf2 + 24.0 * tf4 + 6.0 * nuf2 + 8.0 * tf2 * nuf2;
        double x6poly = -61.0 - 90.0 * tf2 - 45.0 * tf4 - 107.0 * nuf2 + 162.0 * tf2 * nuf2;
        double x7poly = -61.0 - 662.0 * tf2 - 1320.0 * tf4 - 720.0 * (tf4 * tf2);
        double x8poly = 1385.0 + 3633.0 * tf2 + 4095.0 * tf4 + 1575.0 * (tf4 * tf2);
        Lat = philambda + x2frac * x2poly * (x * x) + x4frac * x4poly * Math.Pow(x, 4.0) + x6frac * x6poly * Math.Pow(x, 6.0) + x8frac * x8poly * Math.Pow(x, 8.0);
        Lon = lambda0 + x1frac * x + x3frac * x3poly * Math.Pow(x, 3.0) + x5frac * x5poly * Math.Pow(x, 5.0) + x7frac * x7poly * Math.Pow(x, 7.0);
    }

    /// <summary>
    /// Takes degrees and returns metres: xOut is the easting with 500,000 added and no zone prefix,
    /// yOut the northing; a point on the central meridian gets exactly 500,000.
    /// </summary>
    public void LatLonToUTMXY(double Breite, double Laenge, double zone, ref double xOut, ref double yOut)
    {
        Breite /= cRohGrad;
        Laenge /= cRohGrad;
        MapLatLonToXY(Breite, Laenge, UTMCentralMeridian(zone), ref xOut, ref yOut);
        xOut = xOut * UTMScaleFactor + 500000.0;
        yOut = yOut * UTMScaleFactor;
        // A negative northing lies south of the equator and gets the 10,000,000 m false northing.
        if (yOut < 0.0)
        {
            yOut += 10000000.0;
        }
    }

    /// <summary>
    /// A zone of 0 is taken from the millions of x, truncated, e.g. 32512345 gives 32.
    /// </summary>
    public void UTMXYToLatLon(double x, double y, int zone, bool southhemi, ref double lat, ref double lon)
    {
        if (zone == 0)
        {
            zone = Convert.ToInt32(Math.Floor(x / 1000000.0));
            x %= 1000000.0;
        }

        // A prefixed easting keeps only its last six digits, e.g. 32512345 becomes 512345.
        if (x > 999999.0)
        {
            x %= 1000000.0;
        }

        // Undoes the false easting and scale before the unscaled inverse series.
        x -= 500000.0;
        x /= UTMScaleFactor;
        if (southhemi)
        {
            y -= 10000000.0;
        }

        // Northern northings under 1,000,000 are treated as shortened and raised by 5,000,000.
        if (!southhemi & y < 1000000.0)
        {
            y += 5000000.0;
        }

        y /= UTMScaleFactor;
        double lambda = UTMCentralMeridian(zone);
        // Lat and lon come back in radians; callers multiply by cRohGrad.
        MapXYToLatLon(x, y, lambda, ref lat, ref lon);
    }

    /// <summary>
    /// Uses the UTM inverse series without the scale factor; x must already have the strip prefix
    /// removed. The central meridian is 3 times the strip, e.g. strip 3 gives 9°, and results are
    /// in radians.
    /// </summary>
    public void GKXYToLatLon(double x, double y, int zone, bool southhemi, ref double lat, ref double lon)
    {
        x -= 500000.0;
        if (southhemi)
        {
            y -= 10000000.0;
        }

        double lambda = DegToRad(3 * zone);
        MapXYToLatLon(x, y, lambda, ref lat, ref lon);
    }

    /// <summary>
    /// Forward Gauß-Krüger from degrees; Meridian is the strip number and is not changed here.
    /// Rechtswert gets the strip prefix plus the 500,000 offset, e.g. strip 3 adds 3,500,000.
    /// </summary>
    public void GeogrGauss(double Laenge, double Breite, ref int Meridian, ref double Rechtswert, ref double Hochwert)
    {
        double grosseHalbachse = sm_a;
        double kleineHalbachse = sm_b;
        double e2Strich = (Math.Pow(grosseHalbachse, 2.0) - Math.Pow(kleineHalbachse, 2.0)) / Math.Pow(kleineHalbachse, 2.0);
        int mittelmeridian = Meridian * 3;
        double l = (Laenge - mittelmeridian) / cRohGrad;
        Breite /= cRohGrad;
        double n = (grosseHalbachse - kleineHalbachse) / (grosseHalbachse + kleineHalbachse);
        // Same meridian-arc coefficients as ArcLengthOfMeridian, written as decimals (0.25 = 1/4,
        // 0.5625 = 9/16).
        double alpha = (grosseHalbachse + kleineHalbachse) / 2.0 * (1.0 + 0.25 * Math.Pow(n, 2.0) + 0.015625 * Math.Pow(n, 4.0));
        double beta = -1.5 * n + 0.5625 * Math.Pow(n, 3.0) - 0.09375 * Math.Pow(n, 5.0);
        double gamma = 0.9375 * Math.Pow(n, 2.0) - 0.46875 * Math.Pow(n, 4.0);
        double delta = -0.7291666666666666 * Math.Pow(n, 3.0) + 0.41015625 * Math.Pow(n, 5.0);
        double epsilon = 0.615234375 * Math.Pow(n, 4.0);
        double bogenlaenge = alpha * (Breite + beta * Math.Sin(2.0 * Breite) + gamma * Math.Sin(4.0 * Breite) + delta * Math.Sin(6.0 * Breite) + epsilon * Math.Sin(8.0 * Breite));
        double eta = Math.Sqrt(e2Strich * Math.Pow(Math.Cos(Breite), 2.0));
        double t = Math.Tan(Breite);
        double querRadius = Math.Pow(grosseHalbachse, 2.0) / (kleineHalbachse * Math.Sqrt(1.0 + Math.Pow(eta, 2.0)));
        double hochwert = bogenlaenge + t / 2.0 * querRadius * Math.Pow(Math.Cos(Breite), 2.0) * Math.Pow(l, 2.0) + t / 24.0 * querRadius * Math.Pow(Math.Cos(Breite), 4.0) * (5.0 - Math.Pow(t, 2.0) + 9.0 * Math.Pow(eta, 2.0) + 4.0 * Math.Pow(eta, 4.0)) * Math.Pow(l, 4.0) + t / 720.0 * querRadius * Math.Pow(Math.Cos(Breite), 6.0) * (61.0 - 58.0 * Math.Pow(t, 2.0) + Math.Pow(t, 4.0) + 270.0 * Math.Pow(eta, 2.0) - 330.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 2.0)) * Math.Pow(l, 6.0) + t / 40320.0 * querRadius * Math.Pow(Math.Cos(Breite), 8.0) * (1385.0 - 3111.0 * Math.Pow(t, 2.0) + 543.0 * Math.Pow(t, 4.0) - Math.Pow(t, 6.0)) * Math.Pow(l, 8.0);
        Hochwert = hochwert;
        double rechtswert = querRadius * Math.Cos(Breite) * l + 0.16666666666666666 * querRadius * Math.Pow(Math.Cos(Breite), 3.0) * (1.0 - Math.Pow(t, 2.0) + Math.Pow(eta, 2.0)) * Math.Pow(l, 3.0) + 0.008333333333333333 * querRadius * Math.Pow(Math.Cos(Breite), 5.0) * (5.0 - 18.0 * Math.Pow(t, 2.0) + Math.Pow(t, 4.0) + 14.0 * Math.Pow(eta, 2.0) - 58.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 2.0)) * Math.Pow(l, 5.0) + 0.0001984126984126984 * querRadius * Math.Pow(Math.Cos(Breite), 7.0) * (61.0 - 479.0 * Math.Pow(t, 2.0) + 179.0 * Math.Pow(t, 4.0) - Math.Pow(t, 6.0)) * Math.Pow(l, 7.0);
        Rechtswert = rechtswert + (mittelmeridian / 3.0 + 0.5) * 1000000.0;
    }

    /// <summary>
    /// Returns Laenge and Breite in degrees. A Meridian of 0 is derived from the Rechtswert and
    /// passed back through ref. Shortened input is completed: a Hochwert below 1,000,000 gets
    /// 5,000,000 added and a Rechtswert below 1,000,000 gets the strip prefix.
    /// </summary>
    public void GaussGeogr(double Rechtswert, double Hochwert, ref double Laenge, ref double Breite, ref int Meridian)
    {
        double grosseHalbachse = sm_a;
        double kleineHalbachse = sm_b;
        double e2Strich = (Math.Pow(grosseHalbachse, 2.0) - Math.Pow(kleineHalbachse, 2.0)) / Math.Pow(kleineHalbachse, 2.0);
        if (Meridian == 0)
        {
            // Rounds to a whole number, then integer division keeps the millions, e.g. 3512345
            // gives 3.
            Meridian = Convert.ToInt32(Convert.ToInt32(Rechtswert) / 1000000);
        }

        double mittelmeridian = Meridian * 3;
        if (Hochwert < 1000000.0)
        {
            Hochwert += 5000000.0;
        }

        if (Rechtswert < 1000000.0)
        {
            Rechtswert += Meridian * 1000000;
        }

        // Offset east of the central meridian, e.g. 3512345 in strip 3 gives 12345.
        double dy = Rechtswert - Meridian * 1000000.0 - 500000.0;
        double n = (grosseHalbachse - kleineHalbachse) / (grosseHalbachse + kleineHalbachse);
        double alpha = (grosseHalbachse + kleineHalbachse) / 2.0 * (1.0 + 0.25 * Math.Pow(n, 2.0) + 0.015625 * Math.Pow(n, 4.0));
        // Footpoint coefficients as in FootpointLatitude (1.5 = 3/2, 0.84375 = 27/32).
        double beta = 1.5 * n - 0.84375 * Math.Pow(n, 3.0) + 0.525390625 * Math.Pow(n, 5.0);
        double gamma = 1.3125 * Math.Pow(n, 2.0) - 1.71875 * Math.Pow(n, 4.0);
        double delta = 1.5729166666666667 * Math.Pow(n, 3.0) - 3.2578125 * Math.Pow(n, 5.0);
        double epsilon = 2.142578125 * Math.Pow(n, 4.0);
        double sigma = Hochwert / alpha;
        double phiF = beta * Math.Sin(2.0 * sigma) + gamma * Math.Sin(4.0 * sigma) + delta * Math.Sin(6.0 * sigma) + epsilon * Math.Sin(8.0 * sigma);
        // sigma plus the series is the footpoint latitude in radians, taken as an absolute value.
        phiF = Math.Abs(sigma + phiF);
        double eta = Math.Sqrt(e2Strich * Math.Pow(Math.Cos(phiF), 2.0));
        double querRadius = Math.Pow(grosseHalbachse, 2.0) / (kleineHalbachse * Math.Sqrt(1.0 + Math.Pow(eta, 2.0)));
        double t = Math.Tan(phiF);
        Breite = (phiF + t / (2.0 * Math.Pow(querRadius, 2.0)) * (-1.0 - Math.Pow(eta, 2.0)) * Math.Pow(dy, 2.0) + t / (24.0 * Math.Pow(querRadius, 4.0)) * (5.0 + 3.0 * Math.Pow(t, 2.0) + 6.0 * Math.Pow(eta, 2.0) - 6.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 2.0) - 3.0 * Math.Pow(eta, 4.0) - 9.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 4.0)) * Math.Pow(dy, 4.0) + t / (720.0 * Math.Pow(querRadius, 6.0)) * (-61.0 - 90.0 * Math.Pow(t, 2.0) - 45.0 * Math.Pow(t, 4.0) - 107.0 * Math.Pow(eta, 2.0) + 162.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 2.0) + 45.0 * Math.Pow(t, 4.0) * Math.Pow(eta, 2.0)) * Math.Pow(dy, 6.0) + t / (40320.0 * Math.Pow(querRadius, 8.0)) * (1385.0 + 3633.0 * Math.Pow(t, 2.0) + 4095.0 * Math.Pow(t, 4.0) + 1575.0 * Math.Pow(t, 6.0)) * Math.Pow(dy, 8.0)) * cRohGrad;
        Laenge = mittelmeridian + (1.0 / (querRadius * Math.Cos(phiF)) * dy + 1.0 / (6.0 * Math.Pow(querRadius, 3.0) * Math.Cos(phiF)) * (-1.0 - 2.0 * Math.Pow(t, 2.0) - Math.Pow(eta, 2.0)) * Math.Pow(dy, 3.0) + 1.0 / (120.0 * Math.Pow(querRadius, 5.0) * Math.Cos(phiF)) * (5.0 + 28.0 * Math.Pow(t, 2.0) + 24.0 * Math.Pow(t, 4.0) + 6.0 * Math.Pow(eta, 2.0) + 8.0 * Math.Pow(t, 2.0) * Math.Pow(eta, 2.0)) * Math.Pow(dy, 5.0) + 1.0 / (5040.0 * Math.Pow(querRadius, 7.0) * Math.Cos(phiF)) * (-61.0 - 662.0 * Math.Pow(t, 2.0) - 1320.0 * Math.Pow(t, 4.0) - 720.0 * Math.Pow(t, 6.0)) * Math.Pow(dy, 7.0)) * cRohGrad;
    }
}
