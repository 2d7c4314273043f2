/*
 * Holds the time clock's current entry in static state shared across the app; assigning an entry
 * also pushes its order into DATEN.AktiverAuftrag, and assigning null clears it.
 */
using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Klassen.Stechuhr;
using IXRITRA.XF;
using IXRITRA.XF.Funktionen;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JallaTia.Manager
{
    public class DORRENIXStechuhrmanager
    {
        private static ZeitstrahlItem _AktuellerStechuhrEintrag;
        /// <summary>
        /// The order chosen for the orders tab; set by the time clock.
        /// </summary>
        public static DORRENIX_Auftrag AusgewählterAuftrag { get; set; }

        public static DORRENIX_Auftrag AktuellerAuftrag
        {
            // Reads the order from the entry on each access, giving null while no entry is set.
            get => _AktuellerStechuhrEintrag?.GetAuftrag();
        }


        public static ZeitstrahlItem AktuellerStechuhrEintrag
        {
            get => _AktuellerStechuhrEintrag;
            set
            {
                _AktuellerStechuhrEintrag = value;

                // Keeps DATEN.AktiverAuftrag in step with the entry on every assignment.
                if (value != null)
                    DATEN.AktiverAuftrag = _AktuellerStechuhrEintrag.GetAuftrag();
                else
                    DATEN.AktiverAuftrag = null;
            }
        }

    }
}
