/*
 * Keeps a list of pseudo order numbers, each with an active flag and a remark, and picks out those
 * that apply to the current year. Each item's properties write through gsBindableBase.SetProperty
 * into private fields, which default to active, an empty number and an empty remark.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNr : gsBindableBase
    {

        /// <summary>
        /// Takes the last two digits of the current four-digit year, e.g. "27" for a year ending in
        /// 27. It keeps active numbers that start or end with those digits or with "??", such as
        /// "27-014" or "??5", and orders the result with the default string comparer.
        /// </summary>
        public List<string> GetAktivePseudonummern()
        {
            List<string> nummern = new List<string>();

            string jahr = DateTime.Now.Year.ToString().Substring(2);
            foreach (DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNrItm itm in PseudoAuftragsNrListe.Where(x => x.PseudoAuftragAktiv))
            {
                if (itm.PseudoAuftragNummer.StartsWith(jahr) |
                    itm.PseudoAuftragNummer.EndsWith(jahr) |
                    itm.PseudoAuftragNummer.StartsWith("??") |
                    itm.PseudoAuftragNummer.EndsWith("??"))
                {
                    nummern.Add(itm.PseudoAuftragNummer);
                }
            }

            return nummern.OrderBy(x => x).ToList();
        }


        #region Members

        [DataMember]
        public List<DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNrItm> PseudoAuftragsNrListe { get; set; } = new List<DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNrItm>();

        #endregion
    }
    [Serializable]
    [DataContract]
    public class DORRENIX_Programmparameter_TIM_Einstellungen_PseudoAuftragsNrItm : gsBindableBase
    {
        #region Members
        [DataMember]
        public bool PseudoAuftragAktiv
        {
            get
            {
                return _PseudoAuftragAktiv;
            }
            set
            {
                SetProperty(ref _PseudoAuftragAktiv, value);
            }
        }

        [DataMember]
        public string PseudoAuftragNummer
        {
            get
            {
                return _PseudoAuftragNummer;
            }
            set
            {
                SetProperty(ref _PseudoAuftragNummer, value);
            }
        }

        /// <summary>
        /// Strips a leading or trailing "??" for display, but only when the number is longer than
        /// two characters. "??123" shows "123", "4711??" shows "4711", "??" alone stays "??" and
        /// null shows "". A number with both takes the leading branch, so "??12??" shows "12??".
        /// </summary>
        public string Auftragsnummer_für_Anzeige
        {
            get
            {
                if (PseudoAuftragNummer != null)
                {
                    if (PseudoAuftragNummer.Length > 2)
                    {
                        if (PseudoAuftragNummer.StartsWith("??"))
                        {
                            return PseudoAuftragNummer.Substring(2);
                        }
                        else if (PseudoAuftragNummer.EndsWith("??"))
                        {
                            return PseudoAuftragNummer.Substring(0, PseudoAuftragNummer.Length - 2);
                        }
                    }
                    return PseudoAuftragNummer;
                }
                return "";
            }
        }


        [DataMember]
        public string PseudoAuftragBemerkung
        {
            get
            {
                return _PseudoAuftragBemerkung;
            }
            set
            {
                SetProperty(ref _PseudoAuftragBemerkung, value);
            }
        }
        #endregion

        #region Fields
        /// <summary>
        /// New items start active, so they count in GetAktivePseudonummern as soon as their number
        /// matches.
        /// </summary>
        private bool _PseudoAuftragAktiv = true;
        private string _PseudoAuftragNummer = "";
        private string _PseudoAuftragBemerkung = "";
        #endregion
    }
}
