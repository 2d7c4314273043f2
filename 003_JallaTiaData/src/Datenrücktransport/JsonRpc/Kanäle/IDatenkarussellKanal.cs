/*
 * Async channel that lists project file names for an internal order number and downloads one of
 * them as bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IDatenkarussellKanal
	{
		Task<List<string>> GetSucheGeoProjekteAsync(string AuftragsNrIntern, RpcAnfrageHeader rpcAnfrageHeader);
		Task<byte[]> GetGeoProjektAsync(string AuftragsNrIntern, string ProjektDatei, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
