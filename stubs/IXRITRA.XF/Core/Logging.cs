// Stand-in for the maker's logging library (IXRITRA.Logging): Serilog extensions and the shared logger.
using System;
using System.Runtime.CompilerServices;
using Serilog;

namespace IXRITRA.Logging
{
    public static partial class SerilogExtension
    {
        /// <summary>The application's logger (Serilog's global logger).</summary>
        public static ILogger Logger => Log.Logger;

        public static void TraceStart(this ILogger logger, [CallerMemberName] string methode = "")
            => logger.Verbose("Start {Methode}", methode);

        public static void TraceStop(this ILogger logger, [CallerMemberName] string methode = "")
            => logger.Verbose("Stop {Methode}", methode);

        public static void Error(this ILogger logger, Exception ex)
            => logger.Error(ex, ex.Message);
    }
}

namespace IXRITRA.Logging.Sinks
{
    /// <summary>Mail sink of the maker's logging: holds the customer named in diagnostics mails.</summary>
    public static partial class GsEmailSink
    {
        public static KundenInfo Kunde { get; } = new KundenInfo();

        public class KundenInfo
        {
            public string Name { get; set; }
        }
    }
}
