using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IKonfigurationKanal
	{
		/// <summary>
		/// Returns the user's configuration as the bytes the client turns into program parameters.
		/// </summary>
		Task<byte[]> GetKonfigAsync(RpcAnfrageHeader rpcAnfrageHeader);
	}
}
