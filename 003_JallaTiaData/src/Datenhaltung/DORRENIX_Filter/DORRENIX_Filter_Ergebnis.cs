/*
 * Holds one filter result row and derives its display colour from its first order type, looked up
 * among the Auftragsarten in DATEN.Programmparameter.Grundeinstellungen.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using IXRITRA.Logging;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Filter
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Filter_Ergebnis : JsonDatenSpeicherung
    {
        #region Members

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string Auftragsnummer { get; set; }
        [DataMember]
        public string Beteiligte { get; set; }
        [DataMember]
        public string Auftragsart { get; set; }

        /// <summary>
        /// Uses only the part before the first comma, trimmed, so "Vermessung, Teilung" looks up
        /// "Vermessung"; a null Bezeichnung on either side compares as "". An unmatched non-blank
        /// name yields a new white entry with that name, and a blank one yields null. Any
        /// exception, for instance from a null Auftragsart, yields a white "Unbekannt" entry.
        /// </summary>
        private DORRENIX_Programmparameter_Auftragsart GetAuftragsart()
        {
            try
            {
                var bezeichnung = Auftragsart.Split(',').FirstOrDefault()?.Trim();
                var auftragsart = DATEN.Programmparameter.Grundeinstellungen.Auftragsarten.Where(x => (x.Bezeichnung ?? "") == (bezeichnung ?? "")).FirstOrDefault();

                if (auftragsart == null && bezeichnung.Any())
                {
                    return new DORRENIX_Programmparameter_Auftragsart(bezeichnung, System.Drawing.Color.White);
                }

                return auftragsart;
            }
            catch
            {
                return new DORRENIX_Programmparameter_Auftragsart("Unbekannt", System.Drawing.Color.White);
            }
        }

        /// <summary>
        /// A null Auftragsart makes Any() throw here; an empty one, or one whose first type is
        /// blank, gives white.
        /// </summary>
        public Color Farbe
        {
            get
            {
                if (Auftragsart.Any())
                    return GetAuftragsart()?.FarbeMitAlphaAnpassung ?? System.Drawing.Color.White;
                return System.Drawing.Color.White;
            }
        }
        #endregion
    }
}
