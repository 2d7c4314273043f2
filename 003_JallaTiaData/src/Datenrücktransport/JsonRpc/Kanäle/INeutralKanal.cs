using System;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle
{
	public interface INeutralKanal
	{
		/// <summary>
		/// Needs no request header: answers whether the server is reachable.
		/// </summary>
		Task<bool> PINGAsync();
		Task<Version> VersionAsync();
	}
}
