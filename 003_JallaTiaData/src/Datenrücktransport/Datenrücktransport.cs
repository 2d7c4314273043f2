using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;

namespace JallaTia.Data.Datenrücktransport
{
	public interface IGTG_App
	{
		/// <summary>
		/// Gibt die DORRENIX_App Freie Paramter so zurück wie sie in diesem Server gespeichert sind
		/// </summary>
		byte[] GetDORRENIX_App_Parameter();
	}

	public enum eDatenrücktransportHerkuft
	{
		DorrenixAndroid,
		DorrenixWeb
	}

	public interface IGTG_Datenrücktransport
	{
		/// <summary>
		/// The returned string is the server's response to the upload.
		/// </summary>
		string AuftragRücktransport(DORRENIX_FreieparameterItem[] Parameter, byte[] Auftrag);
		string AuftragsFotoRuecktransport(string Auftragsnummer, DORRENIX_Auftrags_Foto Foto);
	}

	enum eGeorgVerbindungsArt { HTTP, RPC }

}
