/*
 * Records who locked a data record, from which machine and when; GesperrtVon starts at -1 and
 * GesperrtDatum at DateTime.MinValue until set.
 */
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    // ML-09 Speichert die Sperrinformation in einem Datensatz
    public class DORRENIX_Auftrag_Sperrinformation
    {
        public DORRENIX_Auftrag_Sperrinformation()
        {
        }

        [DataMember]
        public DateTime GesperrtDatum { get; set; } = DateTime.MinValue;

        [DataMember]
        public int DatensatzID { get; set; }

        private int _GesperrtVon = -1;

        [DataMember]
        public int GesperrtVon
        {
            get => _GesperrtVon;
            set => _GesperrtVon = value;
        }

        private string _GesperrtRechner = "";

        public void SetGesperrtRechner(string Rechner)
        {
            if (Rechner != null)
            {
                _GesperrtRechner = Rechner;
            }
            else
            {
                _GesperrtRechner = string.Empty;
            }
        }

        /// <summary>
        /// Returned in lower case so machine names compare without regard to case.
        /// </summary>
        [DataMember]
        public string GesperrtRechner
        {
            get { return _GesperrtRechner.ToLower(); }
            // Routes through SetGesperrtRechner, which turns null into an empty string, so a null
            // assignment cannot reach the ToLower in the getter. Serializing reads the getter, so
            // the stored name is lower case.
            set { SetGesperrtRechner(value); }
        }

        public override string ToString()
        {
            // A new instance prints "UserId=-1; DatensatzId=0; Rechner=".
            return "UserId=" + GesperrtVon + "; DatensatzId=" + DatensatzID + "; Rechner=" + GesperrtRechner;
        }
    }
}
