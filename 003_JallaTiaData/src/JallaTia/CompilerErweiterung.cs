/*
 * Adds an extension method that decides whether an exception counts as a missing or lost network
 * connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Sockets;
using Serilog;
using StreamJsonRpc;

namespace JallaTia
{
    /// <summary>
    /// https://stackoverflow.com/questions/14475503/can-i-add-a-method-to-an-existing-object-e-g-in-javascript
    /// </summary>
    internal static class CompilerErweiterung
    {
        private static readonly ILogger log = Log.Logger;

        /// <summary>
        /// Das Internet ist nicht verfügbar.
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static bool istStandardSocketFehler(this Exception ex)
        {
            // A SocketException counts only with exactly this message, and any other socket error
            // returns false before the later checks. Cancellation, lost RPC connections and the
            // two message texts also count.
            if (ex is SocketException sEx)
            {
                return sEx.Message == "No such host is known";
            }
            if (ex is OperationCanceledException)
                return true;

            if (ex is ConnectionLostException)
                return true;

            if (ex.Message == "Socket closed")
                return true;

            if (ex.Message.Contains("Failed to connect to"))
                return true;

            return false;
        }
    }
}
