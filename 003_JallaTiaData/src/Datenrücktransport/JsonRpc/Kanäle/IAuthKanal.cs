using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IAuthKanal
	{
		/// <summary>
		/// Testet nur ob die RpcAnfrageHeader Daten korrekt sind um sich zu verbinden.
		/// </summary>
		Task<bool> IstAuthentifiziertAsync(RpcAnfrageHeader rpcAnfrageHeader);
	}
}
