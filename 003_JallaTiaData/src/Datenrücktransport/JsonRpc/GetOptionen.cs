/*
 * Groups a user token, a request body and a request URL as plain strings.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc
{
    public class GetOptionen
    {
        public string UserToken { get; set; }


        public string PostData { get; set; }

        public string RequestUrl { get; set; }
    }
}
