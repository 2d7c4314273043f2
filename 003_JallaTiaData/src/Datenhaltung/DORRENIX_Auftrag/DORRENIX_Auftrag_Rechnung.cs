/*
 * Holds one billing record of an order, of kind Angebot, Rechnung or Gebührenbescheid, with
 * amounts, dates and recipient. It derives a status label from its kind and payment date.
 */
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrag_Rechnung
    {
        /// <summary>
        /// New records default to Rechnung, not to Angebot, which is 0.
        /// </summary>
        [DataMember]
        public eArt Art { get; set; } = eArt.Rechnung;

        [DataMember]
        public string Rechnungsnummer { get; set; } = "";

        [DataMember]
        public DateTime RechnungVom { get; set; }

        [DataMember]
        public decimal Betrag { get; set; }

        [DataMember]
        public decimal MwStBetrag { get; set; }

        [DataMember]
        public DateTime? BezahltAm { get; set; }

        [DataMember]
        public string Empfänger { get; set; }

        [DataMember]
        public decimal MwStFrei { get; set; }

        [DataMember]
        public decimal Offen { get; set; }

        public string RechnungsStatus
        {
            get
            {
                string SR = "";
                switch (Art)
                {
                    case eArt.Gebührenbescheid:
                        {
                            SR = "Gebührenbescheid";
                            break;
                        }

                    case eArt.Rechnung:
                        {
                            SR = "Rechnung";
                            break;
                        }

                    case eArt.Angebot:
                        {
                            SR = "Angebot";
                            // Angebot returns early and never gets a paid or open suffix.
                            return SR;
                        }
                }
                // Only BezahltAm decides the suffix; Offen is not consulted. A Rechnung with
                // BezahltAm set gives "Rechnung (bezahlt)", and without it "Rechnung (offen)". An
                // Art outside the enum leaves SR empty, giving " (offen)" with a leading space.
                if (BezahltAm.HasValue)
                {
                    SR = SR + " (bezahlt)";
                }
                else
                {
                    SR = SR + " (offen)";
                }
                return SR;
            }
        }

        public enum eArt : int
        {
            Angebot = 0,
            Rechnung = 1,
            Gebührenbescheid = 2
        }

        public override string ToString()
        {
            // Rechnungsnummer starts as an empty string.
            return Rechnungsnummer;
        }
    }
}
