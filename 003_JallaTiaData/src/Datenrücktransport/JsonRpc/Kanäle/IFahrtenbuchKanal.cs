/*
 * Async logbook channel. It lists and saves vehicles, checks licensing, and passes a byte array to
 * TachostandAuswertenAsync, which returns an int.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IFahrtenbuchKanal
	{
		Task<List<DORRENIX_Fahrzeug>> GetFahrzeugeAsync(RpcAnfrageHeader rpcAnfrageHeader);
		Task<bool> SetFahrzeugAsync(DORRENIX_Fahrzeug fahrzeug, RpcAnfrageHeader rpcAnfrageHeader);
		Task<bool> IstLizenziertAsync(RpcAnfrageHeader rpcAnfrageHeader);
		Task<int> TachostandAuswertenAsync(byte[] b, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
