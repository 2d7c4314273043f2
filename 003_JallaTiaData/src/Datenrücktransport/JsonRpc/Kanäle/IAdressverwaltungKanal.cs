/*
 * Async address channel. Full-text search returns address ids, which are then loaded one at a time
 * or as a grouped list, and every call carries an RpcAnfrageHeader.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface IAdressverwaltungKanal
	{
		Task<List<int>> SucheAsync(string Volltextsuchbegriff, bool PrivatAdressen, RpcAnfrageHeader rpcAnfrageHeader);
		Task<DORRENIX_Adresse> GetAdresseAsync(int AdrId, RpcAnfrageHeader rpcAnfrageHeader);
		Task<List<DORRENIX_Adresse>> GetAdresseGruppierungAsync(int AdrId, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
