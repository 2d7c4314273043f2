/*
 * Holds the user token string that RpcAnfrageHeader carries as its Authentication.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc
{
    public class AuthenticationToken
    {
        public string UserToken { get; set; }
    }
}
