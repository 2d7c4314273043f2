/*
 * Serializable record of one Grundbuch sheet with its share, description and owner list.
 * Bezeichnung joins the sheet and its running number as "Blatt/Nr", and ToString shows that label.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Flurstueck_Grundbuch
    {
        [DataMember]
        public string GrundbuchBlatt { get; set; }
        [DataMember]
        public string GrundbuchBlattLaufendeNummer { get; set; }
        [DataMember]
        public string GrundbuchArt { get; set; }
        [DataMember]
        public string GrundbuchAnteil { get; set; }
        [DataMember]
        public string GrundbuchBeschreibung { get; set; }

        public string GrundbuchAnteilAnzeige
        {
            get
            {
                // Returns the share as stored, or "" when it is null, empty or only whitespace.
                if (!string.IsNullOrWhiteSpace(GrundbuchAnteil))
                {
                    return GrundbuchAnteil;
                }

                return "";
            }
        }

        [DataMember] public List<DORRENIX_Adressat> Eigentümer { get; set; } = new List<DORRENIX_Adressat>();

        #region #Funktionen - Wichtig für Mobi

        public override string ToString()
        {
            return Bezeichnung;
        }

        public string Bezeichnung
        {
            get
            {
                // Example: "123" and "4" give "123/4", and an empty number leaves "123". A null
                // sheet with number "4" gives "/4".
                var s = GrundbuchBlatt;
                if (!string.IsNullOrEmpty(GrundbuchBlattLaufendeNummer))
                    s = s + "/" + GrundbuchBlattLaufendeNummer;
                return s;
            }
        }

        #endregion
    }
}
