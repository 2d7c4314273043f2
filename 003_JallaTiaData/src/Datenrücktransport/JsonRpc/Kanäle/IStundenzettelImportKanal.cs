using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IStundenzettelImportKanal
	{
		/// <summary>
		/// Returns the transaction ID that the post and commit calls name.
		/// </summary>
		Task<string> StartTransaktionAsync(RpcAnfrageHeader rpcAnfrageHeader);
		Task<string> CommitTransaktionAsync(string Transaktion, RpcAnfrageHeader rpcAnfrageHeader);
		Task<bool> PostAuftragAsync(string Transaktion, DORRENIX_Datenrücktransport_Auftrag Data, RpcAnfrageHeader rpcAnfrageHeader);
		Task<bool> PostAuftragsFotoAsync(string Transaktion, DORRENIX_Auftrags_Foto Data, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
