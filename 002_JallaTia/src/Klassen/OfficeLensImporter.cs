/*
 * Finds photos that Office Lens saved after being launched from this app and hands them to the
 * gallery page. OfficeLensStarten records the file paths already in the Office Lens picture folder
 * and the start time, then launches the app. DoAutoImport later compares the folder with that
 * record and passes only new paths to frmGalleryEssentials.ImportFoto. The shared Current instance
 * carries the record and start time between these two calls, so both calls must use the same
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen;

namespace JallaTia.Klassen
{
    public class OfficeLensImporter
    {
        private ILogger log { get; } = Serilog.Log.ForContext<OfficeLensImporter>();

        public OfficeLensImporter()
        {
        }

        public static OfficeLensImporter Current = new OfficeLensImporter();

        /// <summary>
        /// MinValue means no import is pending. OfficeLensStarten sets this field and DoAutoImport
        /// resets it.
        /// </summary>
        private DateTime LetzterStart = DateTime.MinValue;

        // https://developer.android.com/training/data-storage/shared-media
        private string InternalPath = "/storage/emulated/0/Pictures/Office Lens";
        private List<string> lstBestandsDateien = new List<string>();

        public void DoAutoImport()
        {
            try
            {
                log.TraceStart();

                if (Xamarin.Forms.Shell.Current == null)
                    return;

                if (Xamarin.Forms.Shell.Current.CurrentPage == null)
                    return;

                // If another page is showing, LetzterStart stays set, so a later call within the
                // window can still import.
                if (Xamarin.Forms.Shell.Current.CurrentPage.GetType() == typeof(Forms.Stechuhr.Auftrag.Fotos.frmGalleryEssentials))
                {
                    // Ten-minute window: after a start at 10:00, a call at 10:08 imports, while a
                    // call at 10:11 does nothing.
                    if (DateTime.Now.Subtract(LetzterStart).TotalMinutes <= 10)
                    {
                        // Reset before importing so that only one call per launch acts. After the
                        // reset, Now minus MinValue is far beyond ten minutes.
                        LetzterStart = DateTime.MinValue;

                        if (UnterstütztAutoImport == true)
                        {
                            // Full paths are compared with those recorded at launch. Only
                            // top-level files whose path was absent then count as new.
                            List<string> lstNeueDateien = Directory.GetFiles(InternalPath).Where(x => lstBestandsDateien.Contains(x) == false).ToList();
                            lstBestandsDateien.Clear();

                            if (lstNeueDateien.Any())
                            {
                                var galerie = (Forms.Stechuhr.Auftrag.Fotos.frmGalleryEssentials)Xamarin.Forms.Shell.Current.CurrentPage;
                                galerie.ImportFoto(lstNeueDateien);
                            }
                        }
                    }
                }

                log.TraceStop();
            }
            catch (Exception ex)
            {
                log.Error(ex, "OfficeLensImporter->DoImport");
            }
        }

        /// <summary>
        /// Gibt an ob das Gerät AutoImport unterstützt
        /// </summary>
        public bool UnterstütztAutoImport
        {
            get
            {
                try
                {
                    // Support simply means the fixed folder exists. Any exception counts as
                    // unsupported.
                    return Directory.Exists(InternalPath);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public void OfficeLensStarten()
        {
            log.Debug("AnwendungStarten");

            // The snapshot is taken before launching so earlier files are never imported. If the
            // folder is missing, the old list is left unchanged.
            if (UnterstütztAutoImport == true)
            {
                log.Debug("UnterstütztAutoImport=1");
                lstBestandsDateien.Clear();
                lstBestandsDateien.AddRange(Directory.GetFiles(InternalPath));
            }
            else
                log.Debug("UnterstütztAutoImport=0");

            LetzterStart = DateTime.Now;
            Betriebssystem.AnwendungStarten("com.microsoft.office.officelens");
        }
    }
}
