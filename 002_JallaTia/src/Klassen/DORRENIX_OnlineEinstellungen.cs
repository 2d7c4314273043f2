/*
 * Stores the app's server address, user token and user name as one object in blob storage for this
 * installation, and reads it back. UpdateAsync fills a new instance from Konstanten.Einstellung,
 * stamps it with the current time and uploads it. UpdateMitProgressbarAsync runs that same update
 * behind a progress form. Upload and download both use Pfad and the class name as the blob name,
 * so they address the same object.
 */
using System;
using System.Threading.Tasks;
using IXRITRA.Funktionen.WebApi.BlobStorage;
using Serilog;
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Forms.Progress;

namespace JallaTia.Klassen
{
    public class DORRENIX_OnlineEinstellungen
    {
        public string GEORGServerAdresse { get; set; }
        public string GEORGUserToken { get; set; }
        public string GEORGBenutzername { get; set; }
        public DateTime UploadDatum { get; set; }

        /// <summary>
        /// Serializes this instance into the blob without compression. Any exception is logged and
        /// swallowed, so a caller cannot tell a failed upload from a successful one.
        /// </summary>
        public async Task UploadAsync()
        {
            try
            {
                log.TraceStart();

                using (BlobStorage<DORRENIX_OnlineEinstellungen> Speicher = new BlobStorage<DORRENIX_OnlineEinstellungen>(Pfad, nameof(DORRENIX_OnlineEinstellungen)))
                    await Speicher.UploadAsync(this, System.IO.Compression.CompressionLevel.NoCompression);

                log.TraceStop();
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Returns null both when no blob exists yet and when any step throws, so null alone does
        /// not distinguish those cases.
        /// </summary>
        public static async Task<DORRENIX_OnlineEinstellungen> DownloadAsync()
        {
            try
            {
                log.TraceStart();

                DORRENIX_OnlineEinstellungen einstellungen = null;

                using (BlobStorage<DORRENIX_OnlineEinstellungen> Speicher = new BlobStorage<DORRENIX_OnlineEinstellungen>(Pfad, nameof(DORRENIX_OnlineEinstellungen)))
                {
                    if (await Speicher.ExistsAsync() == false)
                        return null;

                    einstellungen = await Speicher.DownloadAsync();
                }

                log.TraceStop();
                return einstellungen;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                return null;
            }
        }

        public static async Task UpdateMitProgressbarAsync()
        {
            // Passes UpdateAsync to frmProgress as the work to run, together with two captions.
            await new frmProgress("GEORG® wird aktualisiert ...", "GEORG® wird beendet", UpdateAsync).Go();
        }

        public static async Task UpdateAsync()
        {
            log.TraceStart();

            DORRENIX_OnlineEinstellungen  o = new DORRENIX_OnlineEinstellungen();
            o.GEORGServerAdresse = Konstanten.Einstellung.JallaTiaServer;
            o.GEORGUserToken = Konstanten.Einstellung.GeorgOnlineUserToken;
            o.GEORGBenutzername = Konstanten.Einstellung.GeorgBenutzername;
            // Local time from DateTime.Now, not UTC.
            o.UploadDatum = DateTime.Now;

            log.Debug("GEORGServerAdresse:" + o.GEORGServerAdresse);
            // Only logs whether a token is present ("***" or empty), so the token value stays out
            // of the log.
            log.Debug("GEORGUserToken:" + (string.IsNullOrEmpty(o.GEORGUserToken) ? "" : "***"));
            log.Debug("GEORGBenutzername:" + o.GEORGBenutzername);
            log.Debug($"{nameof(o.UploadDatum)}:{o.UploadDatum}");

            await o.UploadAsync();

            log.TraceStop();
        }

        //---------------------------------------------------------
        private static ILogger log { get; } = Serilog.Log.ForContext<DORRENIX_OnlineEinstellungen>();

        /// <summary>
        /// Computed once when the type initializes. Because it is a public mutable field,
        /// reassigning it redirects later uploads and downloads.
        /// </summary>
        public static string Pfad = Xamarin.Essentials.AppInfo.PackageName + "." + Anwendung.InstallationsID();
    }
}
