// Stand-in for the maker's IXRITRA.Funktionen.GsWebClient (IXRITRA library): the maker's web client, a
// System.Net.WebClient.
namespace IXRITRA.Funktionen
{
    public class GsWebClient : System.Net.WebClient
    {
    }
}
