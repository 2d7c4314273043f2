// Stand-in for the routing web service the time clock asks for the distance between two points (GoogleMaps in 002:
// GET <RoutenplanerAdresse>json?origin=<lat>,<long>&destination=<lat>,<long>&key=...). A plain stand-in of a routing
// server, hosted by the office server stand-in under maps/api/directions/: the distance of a route is the great-circle
// distance of the two points (no roads), answered as {"status":"OK","routes":[{"legs":[{"distance":{"value":<metres>}}]}]}.
// Points it cannot read give "status":"INVALID_REQUEST". The app is pointed at it by the setting RoutenplanerAdresse
// (e.g. http://127.0.0.1:5080/maps/api/directions/).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace GeorgServer
{
    public static class Routenplaner
    {
        const double Erdradius = 6371000d;

        public static void Anlegen(WebApplication app)
        {
            app.MapGet("maps/api/directions/json", (HttpContext c) =>
            {
                object antwort;
                if (Punkt(c.Request.Query["origin"], out double breite1, out double länge1) && Punkt(c.Request.Query["destination"], out double breite2, out double länge2))
                {
                    double meter = Math.Round(Entfernung(breite1, länge1, breite2, länge2));
                    antwort = new { status = "OK", routes = new[] { new { legs = new[] { new { distance = new { value = meter } } } } } };
                }
                else
                    antwort = new { status = "INVALID_REQUEST", routes = new object[0] };
                return Results.Text(JsonConvert.SerializeObject(antwort), "application/json");
            });
        }

        /// <summary>"latitude,longitude" in degrees with a decimal point.</summary>
        static bool Punkt(string text, out double breite, out double länge)
        {
            breite = länge = 0;
            var teile = (text ?? "").Split(',');
            return teile.Length == 2
                && double.TryParse(teile[0], NumberStyles.Float, CultureInfo.InvariantCulture, out breite)
                && double.TryParse(teile[1], NumberStyles.Float, CultureInfo.InvariantCulture, out länge)
                && Math.Abs(breite) <= 90 && Math.Abs(länge) <= 180;
        }

        /// <summary>Great-circle distance in metres (haversine formula on a sphere of the earth's mean radius).</summary>
        public static double Entfernung(double breite1, double länge1, double breite2, double länge2)
        {
            double rad = Math.PI / 180d;
            double dB = (breite2 - breite1) * rad, dL = (länge2 - länge1) * rad;
            double a = Math.Pow(Math.Sin(dB / 2), 2) + Math.Cos(breite1 * rad) * Math.Cos(breite2 * rad) * Math.Pow(Math.Sin(dL / 2), 2);
            return 2 * Erdradius * Math.Asin(Math.Min(1d, Math.Sqrt(a)));
        }
    }
}
