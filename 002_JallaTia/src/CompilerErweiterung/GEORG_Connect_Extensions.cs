/*
 * Checks whether the remote service is usable: a ping first, then an authentication check, both
 * sharing one cancellation source. A failed ping returns false without a dialog. A successful ping
 * with failed authentication shows a message, deletes the program parameter file and ends the
 * process. Exceptions are logged and reported as false.
 */
using JallaTia.Data.Datenrücktransport;
using IXRITRA.Logging;

using Serilog;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace JallaTia.CompilerErweiterung
{
	public static class GEORG_Connect_Extensions
	{
		public static async Task<bool> IstVerbundenAsync(this GEORG_Connect rs)
		{
			// This overload owns its source and disposes it after the await, so the check cannot
			// be cancelled from outside.
			using (var tokenSource = new CancellationTokenSource())
			{
				return await rs.IstVerbundenAsync(tokenSource);
			}
		}

		public static async Task<bool> IstVerbundenAsync(this GEORG_Connect rs, CancellationTokenSource tokenSource)
		{
			ILogger logger = SerilogExtension.Logger.ForContext<GEORG_Connect>();

			try
			{
				logger.Debug("IstVerbundenAsync");
				logger.Debug("PingAsync");
				if (await rs.PINGAsync(tokenSource))
				{
					logger.Information("PING erfolgreich");

					logger.Debug("IstAuthentifiziertAsync");
					if (await rs.IstAuthentifiziertAsync(tokenSource))
					{
						logger.Information("IstAuthentifiziertAsync true");
						return true;
					}
					else
					{
						logger.Debug("IstAuthentifiziertAsync = (FALSE)");

						await Shell.Current.CurrentPage.DisplayAlert("",
							Konstanten.Texte.Dialoge_Nachricht_AppNichtAutentifiziert,
							Konstanten.Texte.Dialoge_OK);


						logger.Information("Lösche Parameter-Datei, um eine erneute Anmeldung zu erzwingen");
						// Deleting the parameter file before killing the process makes the next
						// start require a new login; after Kill this path never reaches the false
						// return.
						File.Delete(JallaTia.Data.DATEN.GetProgrammparameterPfad());

						logger.Information("DORRENIX wird HART beendet.");
						Process.GetCurrentProcess().Kill();
					}
				}

				return false;
			}
			catch (Exception ex)
			{
				logger.Error(ex.ToString());
				return false;
			}
		}
	}
}
