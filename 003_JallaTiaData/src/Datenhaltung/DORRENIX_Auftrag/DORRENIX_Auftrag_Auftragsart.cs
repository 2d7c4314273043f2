/*
 * Holds an order type's name and an integer colour as a data contract, with constructors for
 * deserialization, for copying from a program-parameter type, or for a bare name.
 */
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrag_Auftragsart
    {
        [DataMember]
        public string Bezeichnung { get; set; }

        [DataMember]
        public int Farbe { get; set; }

        //Konstruktor für serialisierung
        public DORRENIX_Auftrag_Auftragsart()
        {

        }

        public DORRENIX_Auftrag_Auftragsart(DORRENIX_Programmparameter.DORRENIX_Programmparameter_Auftragsart Auftragsart)
        {
            // Only the name is copied; Farbe stays 0.
            Bezeichnung = Auftragsart.Bezeichnung;
        }
        public DORRENIX_Auftrag_Auftragsart(string Bezeichnung)
        {
            this.Bezeichnung = Bezeichnung;
        }

    }
}
