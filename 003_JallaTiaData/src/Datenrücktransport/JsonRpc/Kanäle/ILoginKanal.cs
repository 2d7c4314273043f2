using JallaTia.Data.Datenhaltung.DORRENIX_Login;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface ILoginKanal
	{
		/// <summary>
		/// Both methods take no request header: they are called before a user token exists.
		/// </summary>
		Task<List<DORRENIX_Programmparameter_GEORG_Benutzer>> GetUserAsync();
		Task<DORRENIX_Usertoken> LoginAsync(DORRENIX_Anmeldedaten Anmeldedaten);
	}
}
