using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenrücktransport;
using Serilog;

namespace JallaTia.Klassen
{
    /// <summary>
    /// Holds only a logger so far.
    /// </summary>
    class GeorgRsServerVerbindung
    {
        private static ILogger log { get; } = Log.ForContext<GeorgRsServerVerbindung>();
    }
}
