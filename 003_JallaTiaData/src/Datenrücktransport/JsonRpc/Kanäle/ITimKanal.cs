using JallaTia.Data.TIM.Zeitkonto;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface ITimKanal
	{
		Task<List<ZeitkontoEintrag>> GetGeorgBenutzerAnwesenheitAsync(int MitarbeiterId, DateTime Datum, RpcAnfrageHeader rpcAnfrageHeader);
		/// <summary>
		/// Adds or changes one time-account entry and returns its ID.
		/// </summary>
		Task<int> AddOrUpdateBenutzerAnwesenheitAsync(ZeitkontoEintrag Eintrag, RpcAnfrageHeader rpcAnfrageHeader);
	}
}
