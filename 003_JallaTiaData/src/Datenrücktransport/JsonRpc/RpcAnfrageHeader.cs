/*
 * Request header whose only content is an AuthenticationToken, which may be null.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc
{
    public class RpcAnfrageHeader
    {
        public AuthenticationToken Authentication { get; set; }
    }
}
