/*
 * Computes the driving distance between two coordinates through the public OSRM routing service
 * and returns it in kilometres, or null when no usable result comes back. Both points are
 * converted to the geographic system and written into the request path. The JSON reply is then
 * deserialized, and the smallest route distance is scaled from metres. Route holds the one value
 * read from each route in the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using IXRITRA.Logging;
using Serilog;

namespace JallaTia.Klassen.Routenplaner;

public class OSRM :  IRoutenplaner
{
        private ILogger log = Log.Logger.ForContext<OSRM>();
    
        // route/v1/profile/{coordinates}[.{format}]?option=value
        // ∑ https://project-osrm.org/docs/v5.24.0/api/#general-options
        private string _requestFormat = "http://router.project-osrm.org/route/v1/driving/{0};{1}?overview=false";


        public async Task<double?> BerechneEntfernungAsync(JallaTia.Data.Datenhaltung.Koordinate startAddress, JallaTia.Data.Datenhaltung.Koordinate endAddress)
        {
            log.TraceStart("BerechneEntfernungAsync");
            
            log.Debug("startAddress {@0} endAddress {@1}", startAddress, endAddress);
            // Both points are converted before formatting, and the request then writes each
            // waypoint as Y first, then X.
            startAddress = startAddress.ConvertKoordinate(JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr);
            endAddress = endAddress.ConvertKoordinate(JallaTia.Data.Datenhaltung.Koordinate.KoordSystem.Geogr);
            log.Debug("startAddress {@0} endAddress {@1}", startAddress, endAddress);
            
            // Fixing the decimal point keeps the output culture independent, since a decimal comma
            // would clash with the comma that separates the two values of a waypoint.
            System.Globalization.NumberFormatInfo numbInfo = new System.Globalization.NumberFormatInfo();
            numbInfo.NumberDecimalSeparator = ".";
            List<string> waypoints = new List<string>();
            waypoints.Add(startAddress.Y.ToString(numbInfo) + "," + startAddress.X.ToString(numbInfo));
            waypoints.Add(endAddress.Y.ToString(numbInfo) + "," + endAddress.X.ToString(numbInfo));

            // The two waypoints fill {0} and {1}, which the format joins with a semicolon.
            string routeRequest = string.Format(_requestFormat, waypoints.ToArray());

            try
            {
                string encodedRequest = System.Web.HttpUtility.UrlPathEncode(routeRequest);
                
                // Network failures and malformed JSON throw here and end in the catch, which
                // returns null.
                var result = System.Text.Json.JsonSerializer.Deserialize<MapRoute>(await Konstanten.HttpClient.GetStringAsync(encodedRequest));
                if (result != null)
                {
                    if (result.Routes != null && result.Routes.Any())
                    {
                        // When several routes come back, the smallest distance wins.
                        double entfernung = result.Routes.Select(r => r.Distance).OrderBy(distance => distance).FirstOrDefault();
                        
                        // A zero or negative distance counts as no result.
                        if (entfernung > 0)
                        {
                            log.Debug("Berechnete Entfernung: {0} Meter", entfernung);
                            // Converts metres to kilometres, so 12345 becomes 12.345.
                            entfernung = entfernung /1000;
                            log.Debug("Berechnete Entfernung: {0} km", entfernung);
                            return entfernung;
                        }
                        else
                        {
                            log.Warning("Berechnete Entfernung ist 0 oder negativ: {0} Meter", entfernung);
                            return null;
                        }
                    }
                    else
                    {
                        log.Warning("RouteData.Routes is null or empty");
                        return null;
                    }
                }
                else
                {
                    log.Warning("RouteData is null");
                    return null;
                }
            }
            catch (Exception e)
            {
                log.Error(e, "BerechneEntfernungAsync");
                return null;
            }
        }
}

/// <summary>
/// Only the distance field of each JSON route is mapped, and the deserializer ignores all other
/// fields.
/// </summary>
public class Route
{
    [System.Text.Json.Serialization.JsonPropertyName("distance")]
    public double Distance { get; set; }
}
