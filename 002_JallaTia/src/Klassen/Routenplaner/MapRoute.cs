using System.Collections.Generic;

namespace JallaTia.Klassen.Routenplaner;

/// <summary>
/// Answer of the routing service (OSRM route API): the routes found, each with its distance.
/// </summary>
public class MapRoute
{
    [System.Text.Json.Serialization.JsonPropertyName("routes")]
    public List<Route> Routes { get; set; }
}
