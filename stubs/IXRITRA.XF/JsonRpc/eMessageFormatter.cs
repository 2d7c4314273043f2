// Stand-in for the maker's IXRITRA.Funktionen.JsonRpc.eMessageFormatter: the message formatter a
// KanalClient (and the server's channel host) uses on every channel.
namespace IXRITRA.Funktionen.JsonRpc
{
    public enum eMessageFormatter
    {
        /// <summary>StreamJsonRpc's JsonMessageFormatter (Newtonsoft.Json) with header-delimited messages.</summary>
        JsonSerializer,
    }
}
