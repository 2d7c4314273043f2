/*
 * Downloads a document, or its preview, from the order's document explorer into the app cache and
 * re-downloads only when the cached file's write time no longer matches the document's time stamp.
 * Both download methods create a tmp folder below the cache directory and validate the name
 * through PfadImOrdner. They then compare times, fetch bytes for the current order's AufId, and
 * stamp the written file with itm.Dt so the next call finds a match. A small helper also sorts
 * exceptions into common socket errors.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_DokEx;
using JallaTia.Manager;

using IXRITRA.XF.Forms.Progress;

using Serilog;

using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

using Xamarin.Essentials;

using static IXRITRA.Logging.SerilogExtension;

namespace JallaTia.CompilerErweiterung
{
	public static class CompilerErweiterung
	{
		#region Felder

		private static readonly ILogger log = Serilog.Log.Logger;

		/// <summary>
		///         Mit dieser Funktion wird ein Dokument aus dem LIVE-GEORG heruntergeldagen und
		///         lokal gespeichert.
		/// </summary>
		/// <param name="itm"></param>
		public static async Task<string> SaveWithCache(this DORRENIX_DokEx itm, bool mitProgress)
		{
			log.TraceStart();

			try
			{
				var path = Path.Combine(FileSystem.CacheDirectory, "tmp");
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);

				}

				// PfadImOrdner throws for names that resolve outside the folder; here the catch
				// turns that into an empty return value.
				path = PfadImOrdner(path, itm.Name);

				var webDt = itm.Dt;
				var localDt = DateTime.MinValue;

				if (File.Exists(path))
					localDt = File.GetLastWriteTimeUtc(path);

				// The default string forms of both UTC times are compared, so times that differ
				// only below the shown precision count as equal; a missing file always forces a
				// download.
				if (!File.Exists(path) || webDt.ToUniversalTime().ToString() != localDt.ToString())
				{
					log.Information("Die Datei \"{0}\" wird neu heruntergeladen.", path);

					using (var preDlg = new frmProgress())
					{
						byte[] bytes = null;

						if (mitProgress) preDlg.Show("Bitte warten, Download läuft...");
						bytes = await Konstanten.GeorgRS.Auftragsverwaltung.DownloadDokExFileAsync(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId, itm);

						if (bytes != null)
						{
							File.WriteAllBytes(path, bytes);
							// Stamping the file with the document time is what lets the comparison
							// above skip the next download.
							File.SetLastWriteTimeUtc(path, itm.Dt);
						}
						else
							log.Error("Keine Daten aus dem Dokument-Explorer des LIVE GEORG erhalten");
					}


				}
				else
					log.Information("Die Datei \"{0}\" wurde NICHT erneut heruntergeladen.", path);

				log.TraceStop();

				// The path is returned even when no bytes arrived, in which case no file, or an
				// older one, may be at that path.
				return path;
			}
			catch (Exception ex)
			{ log.Error(ex, "SaveWithCache"); }

			// An empty string is what callers get after any exception in the steps above.
			return string.Empty;
		}

		/// <summary>
		/// Uses the same caching rule in tmp/Vorschau, but without a try/catch, so name, IO and
		/// download exceptions reach the caller.
		/// </summary>
		public static async Task<string> CachePreview(this DORRENIX_DokEx itm, bool MitProgress)
		{
			var path = Path.Combine(FileSystem.CacheDirectory, "tmp", "Vorschau");
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			path = PfadImOrdner(path, itm.Name);

			var webDt = itm.Dt;
			var localDt = DateTime.MinValue;

			if (File.Exists(path))
				localDt = File.GetLastWriteTimeUtc(path);

			if(!File.Exists(path) || webDt.ToUniversalTime().ToString() != localDt.ToString())
			{
				// => Die Datei muss erneut runtergeladen werden:
				byte[] bytes = null;

				using (var preDlg = new frmProgress())
				{
					if (MitProgress) preDlg.Show("Bitte warten, Download läuft...");
					bytes = await Konstanten.GeorgRS.Auftragsverwaltung.DownloadDokExFilePreviewAsync(DORRENIXAuftragsprojektmanager.Instanz.Auftrag.AufId, itm);
				}

				if (bytes != null)
				{
					File.WriteAllBytes(path, bytes);
					File.SetLastWriteTimeUtc(path, itm.Dt);
				}
			}

			return path;
		}

		#endregion Felder

		#region Methoden

		private static string PfadImOrdner(string ordner, string name)
		{
			// The base path gets exactly one trailing separator so a sibling such as tmp2 cannot
			// pass the prefix test; the length test rejects empty names or "." that resolve to the
			// folder itself, and "../x" fails the prefix test.
			var basis = Path.GetFullPath(ordner).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var ziel = Path.GetFullPath(Path.Combine(basis, name ?? string.Empty));

			if (!ziel.StartsWith(basis, StringComparison.Ordinal) || ziel.Length <= basis.Length)
				throw new ArgumentException("Ungültiger Dateiname: " + name, nameof(name));

			// The combination with the given folder is returned, not the normalized full path.
			return Path.Combine(ordner, name);
		}

		/// <summary>
		/// Exact ordinal message matches only: a SocketException counts if it reads "No such host
		/// is known", any exception counts if it reads "Socket closed".
		/// </summary>
		public static bool istStandardSocketFehler(this System.Exception ex)
		{
			if(ex is SocketException sockEx)
			{
				return sockEx.Message == "No such host is known";
			}

			if(ex.Message == "Socket closed")
			{
				return true;
			}

			return false;
		}

		#endregion Methoden
	}
}
