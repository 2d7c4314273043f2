/*
 * Export settings that hold Gruppenleiter, four Mitarbeiter slots and Fahrzeug as strings, plus
 * two flags. The strings default to empty rather than null, so callers can read them without null
 * checks. UebertragungAlsStundensumme and FahrzeitenUndKmBerechnen both default to true.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using System.Runtime.Serialization;


namespace JallaTia.Data.Datenrücktransport.DorrenixWeb
{
    public class DorrenixWeb_ExportEinstellungen
    {
     

        [DataMember]
        public string Gruppenleiter { get; set; } = string.Empty;


        [DataMember]
        public string Mitarbeiter1 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter2 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter3 { get; set; } = string.Empty;

        [DataMember]
        public string Mitarbeiter4 { get; set; } = string.Empty;


        [DataMember]
        public string Fahrzeug { get; set; } = string.Empty;

        [DataMember]
        public bool UebertragungAlsStundensumme { get; set; } = true;


        [DataMember]
        public bool FahrzeitenUndKmBerechnen { get; set; } = true;

      
    }
}
