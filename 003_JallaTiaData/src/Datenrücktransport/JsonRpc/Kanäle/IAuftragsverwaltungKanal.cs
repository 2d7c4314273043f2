/*
 * Async order channel, with every call carrying an RpcAnfrageHeader. It checks which internal
 * order numbers exist, reads coordinates, and posts return data and photos. It also loads an order
 * in short, preview or Georg form by number or id, downloads attached files or their previews as
 * bytes, reads lock information, updates an order and searches by a term.
 */
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IAuftragsverwaltungKanal
	{
		Task<Dictionary<string, int>> GetAuftragExistAsync(IEnumerable<string> AuftragsNrIntern, RpcAnfrageHeader rpcAnfrageHeader);
		Task<Koordinate> GetAuftragKoordinateAsync(string AuftragsNrInter, RpcAnfrageHeader rpcAnfrageHeader);
		Task<string> PostAuftragAsync(string AuftragsNrIntern, DORRENIX_Datenrücktransport_Auftrag Data, RpcAnfrageHeader rpcAnfrageHeader);
		Task<string> PostAuftragsFotoAsync(string AuftragsNrIntern, DORRENIX_Auftrags_Foto Data, RpcAnfrageHeader rpcAnfrageHeader);
		Task<DORRENIX_Auftrag> GetKurzAuftragAsync(string AuftragsNr, RpcAnfrageHeader rpcAnfrageHeader);
		Task<DORRENIX_Auftrag> GetVorschauAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader);
		/// <summary>
		/// Overload of GetKurzAuftragAsync that takes the numeric order id instead of the order
		/// number.
		/// </summary>
		Task<DORRENIX_Auftrag> GetKurzAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader);
		Task<DORRENIX_Auftrag> GetGeorgAuftragAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader);
		Task<byte[]> DownloadDokExFileAsync(int AufId, string File, RpcAnfrageHeader rpcAnfrageHeader);
		Task<byte[]> DownloadDokExFilePreviewAsync(int AufId, string File, RpcAnfrageHeader rpcAnfrageHeader);
		Task<DORRENIX_Auftrag_Sperrinformation> GetSperrinformationAsync(int AufId, RpcAnfrageHeader rpcAnfrageHeader);
		Task<bool> UpdateAuftragAsync(DORRENIX_Auftrag Auftrag, RpcAnfrageHeader rpcAnfrageHeader);
		Task<int> AuftragSuchenAsync(string Suchbegriff, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
