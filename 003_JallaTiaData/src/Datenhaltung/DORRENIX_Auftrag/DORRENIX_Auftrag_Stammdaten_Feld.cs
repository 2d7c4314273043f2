/*
 * Wraps one master-data value of an order together with its field label from the program
 * parameters, deriving from gsBindableBase so that Wert changes go through SetProperty.
 */
using IXRITRA.Funktionen.MVVM;
using JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter;
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrag_Stammdaten_Feld : gsBindableBase
    {
        [DataMember]
        public string Wert
        {
            get { return _Wert; }
            set { SetProperty(ref _Wert, value); }
        }
        private DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung _FeldBeschriftung;


        /// <summary>
        /// Not a data member, so only Wert travels with the data. The getter creates an empty label
        /// when none is set, so callers get no null even after a constructor or SetFeldbeschriftung
        /// stored null.
        /// </summary>
        public DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung FeldBeschriftung
        {
            get
            {
                if (_FeldBeschriftung == null)
                {
                    _FeldBeschriftung = new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung();
                }
                return _FeldBeschriftung;
            }
        }

        private string _Wert = "";

        public DORRENIX_Auftrag_Stammdaten_Feld(string Value)
        {
            // Goes through the Wert setter, so a null Value replaces the empty default.
            Wert = Value;
        }

        // Konstruktor mit Feldbeschriftung
        public DORRENIX_Auftrag_Stammdaten_Feld(string Value, DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung Beschriftung)
        {
            Wert = Value;
            _FeldBeschriftung = Beschriftung;
         }
        public void SetFeldbeschriftung(DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung Beschriftung)
        {
            _FeldBeschriftung = Beschriftung;
        }

        public DORRENIX_Auftrag_Stammdaten_Feld()
        {
            //Notwendig für Serialisierung
            _FeldBeschriftung = new DORRENIX_Programmparameter_Auftragsart_Feldbeschriftung();
        }

        public override string ToString()
        {
            // Returns Wert; a null Wert gives null.
            return Wert;
        }
    }
}
