/*
 * Describes one party to an order: an address, a Zeichen string, a list of status entries and a
 * list of extra fields. New instances start with an empty address and empty lists, so ToString and
 * the status texts work without setup. Each status entry carries a name and a KT flag.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Adresse;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag_Beteiligter
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrag_Beteiligter
    {
        /// <summary>
        /// Joins every status Bezeichnung with ", "; statuses RA and KT give "RA, KT", and an empty
        /// list gives an empty string.
        /// </summary>
        public string StatusAlsText
        {
            get { return string.Join(", ", Status.Select(x => x.Bezeichnung).ToArray()); }
        }

        /// <summary>
        /// Builds the same string as StatusAlsText.
        /// </summary>
        public string StatusAlsKurzText
        {
            get { return string.Join(", ", Status.Select(x => x.Bezeichnung).ToArray()); }
        }

        public override string ToString()
        {
            // Throws if Adresse has been set to null.
            return Adresse.ToString();
        }

        //Keine ID, die noetig ist von den DORRENIX_Adresse Datenen ist DatenbankId, aber die brauchen wir für xml nicht

        [DataMember]
        public DORRENIX_Adresse.DORRENIX_Adresse Adresse { get; set; }

        [DataMember]
        public string Zeichen { get; set; } = "";

        [DataMember]
        public List<DORRENIX_Auftrag_Beteiligter_Status> Status { get; set; } = new List<DORRENIX_Auftrag_Beteiligter_Status>();

        [DataMember]
        public List<DORRENIX_Auftrag_Stammdaten_Feld> Felder { get; set; } = new List<DORRENIX_Auftrag_Stammdaten_Feld>();

        public DORRENIX_Auftrag_Beteiligter()
        {
            // Gives ToString an address to delegate to from the start.
            Adresse = new DORRENIX_Adresse.DORRENIX_Adresse();
        }
    }

    // ML-09
    // Status eines Beteiligten (RA, KT, AG)
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrag_Beteiligter_Status
    {
        [DataMember]
        public string Bezeichnung { get; set; } = "";

        [DataMember]
        public bool KT { get; set; }

        //Konstruktor für Datenbank und xml Deserialisierung
        public DORRENIX_Auftrag_Beteiligter_Status()
        {
        }

        //Konstructor für Verwendung im Programm
        public DORRENIX_Auftrag_Beteiligter_Status(string Bez, bool KT)
        {
            Bezeichnung = Bez;
            // The this. prefix is needed because the parameter shadows the property.
            this.KT = KT;
        }

        public override string ToString()
        {
            return Bezeichnung;
        }
    }
}
