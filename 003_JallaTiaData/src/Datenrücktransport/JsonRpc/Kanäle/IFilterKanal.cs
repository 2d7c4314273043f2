/*
 * Async filter channel. It lists the stored filters, runs one to get only matching ids, and
 * filters by full text with Limit defaulting to 50.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Filter;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IFilterKanal
	{
		Task<List<DORRENIX_Filter>> GetFilterAsync(RpcAnfrageHeader rpcAnfrageHeader);
		Task<List<int>> FilterAusführenNurAufIDsAsync(int FilterId, RpcAnfrageHeader rpcAnfrageHeader);
		Task<List<DORRENIX_Filter_Ergebnis>> VolltextfilterAsync(string Suchbegriff, RpcAnfrageHeader rpcAnfrageHeader, int Limit = 50);
	}
}
