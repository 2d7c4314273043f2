/*
 * Reads the lines of a settings QR code into a token, the user names, a return address and an
 * initial order. GetDORRENIXParameter then uses the address and token to fetch program parameters
 * from a server. The constructor taking lines must run first, because the fetch reads the
 * properties it fills. On success the fetched parameters receive the QR values, replace the global
 * DATEN.Programmparameter and are saved, and the GPS tracker is started.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using JallaTia.Klassen;

using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;

using static JallaTia.Konstanten;
using IXRITRA.XF.Forms.Progress;

using Xamarin.Forms;

namespace JallaTia.Klassen.QRCode
{
	class JallaTia_Qr_Code_Einstellungen
	{
		public JallaTia_Qr_Code_Einstellungen()
		{ 
			
		}

		/// <summary>
		/// Auftragsnummer
		/// </summary>
		public string? InitialisierungsAuftrag { get; set; }

		/// <summary>
		/// URL, von welcher die DORRENIX-Einstellungen geholt werden können.
		/// </summary>
		public string? GEORGRücktransportAdresse { get; set; }

		/// <summary>
		/// Zum Download der Einstellungen notwendig.
		/// </summary>
		public string? GeorgOnlineUserToken { get; set; }
		
		/// <summary>
		/// Georgberechtigter - (nicht der Klarname)
		/// </summary>
		public string? GeorgBenutzername { get; set; }
		
		/// <summary>
		/// Georgberechtigter - Klarname
		/// </summary>
		public string? GeorgEchtername { get; set; }

		/// <summary>
		/// Only lines whose first entry is "GTGE" in any case are read, and lines[2] is never read.
		/// Version 1 holds the token, address and order at 3 to 5; version 2 holds the token, user
		/// name, real name, address and order at 3 to 7. Other markers or versions leave every
		/// property null.
		/// </summary>
		public JallaTia_Qr_Code_Einstellungen(string[] lines)
		{
			if (lines[0].ToUpper() == "GTGE")
			{
				if (lines[1] == "1")
				{
					GeorgOnlineUserToken = lines[3];

					string rÜckTransportAdresseString = lines[4];

					if (rÜckTransportAdresseString.Any())
					{
						GEORGRücktransportAdresse = new UriBuilder(rÜckTransportAdresseString).Uri.ToString();
					}

					InitialisierungsAuftrag = lines[5];
				}
				else if (lines[1] == "2")
				{
					GeorgOnlineUserToken = lines[3];
					GeorgBenutzername = lines[4];
					GeorgEchtername = lines[5];

					string rÜckTransportAdresseString = lines[6];

					if (rÜckTransportAdresseString.Any())
					{
						GEORGRücktransportAdresse = new UriBuilder(rÜckTransportAdresseString).Uri.ToString();
					}

					InitialisierungsAuftrag = lines[7];
				}
			}
		}

		/// <summary>
		/// The using block closes the progress dialog on every path out. A failure while setting
		/// its title is swallowed so the download still runs.
		/// </summary>
		public async Task<DORRENIX_Programmparameter?> GetDORRENIXParameter()
		{
			using (var frmp = new frmProgress())
			{
				try
				{
					frmp.Titel = Texte.Dialoge_Fortschritt_Datenaustausch;
				}
				catch (System.Exception)
				{
				}
                
                DORRENIX_Programmparameter? iKatOnlineDaten = await GeorgRsServerVerbindung.GetDORRENIXEinstellungen(GEORGRücktransportAdresse, GeorgOnlineUserToken);

                // A null result leaves the global settings untouched and is returned as null.
                if(iKatOnlineDaten != null)
				{
                    //Zuweisung, da nicht in JSON-Datei vorhanden
                    iKatOnlineDaten.GeorgOnlineUserToken = GeorgOnlineUserToken;
                    iKatOnlineDaten.GeorgBenutzername = GeorgBenutzername;
                    iKatOnlineDaten.GeorgEchtername = GeorgEchtername;
                    iKatOnlineDaten.GEORGRücktransportAdresse = GEORGRücktransportAdresse;

                    //Person aus iKatOnlineDaten "übernehmen"
                    Einstellungen.Benutzername = iKatOnlineDaten.GeorgEchtername;
                    Einstellungen.LizenzID = iKatOnlineDaten.Lizenz.LizenzID;

                    DATEN.Programmparameter = iKatOnlineDaten;

					// Saving follows the assignment, so the newly fetched parameters are the ones
					// written.
					DATEN.Programmparameter.Speichern();

					KonstantenUndFunktionen.GPSTrackerStarten();
				}

				return iKatOnlineDaten;
            }
		}
	}
}
