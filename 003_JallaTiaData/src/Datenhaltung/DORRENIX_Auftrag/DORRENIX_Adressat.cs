using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract]
    [Serializable()]
    public class DORRENIX_Adressat
    {
        //Bezeichnung - Zeile 0
        //Vorgebene Bezeichnungung z.B. Herr, Frau, Firma, etc. wird nicht angezeigt
        [DataMember]
        public string Zeile0 { get; set; }

        [DataMember]
        public string Zeile1 { get; set; }

        [DataMember]
        public string Zeile2 { get; set; }

        [DataMember]
        public string Zeile3 { get; set; }

        [DataMember]
        public string Zeile4 { get; set; }

        [DataMember]
        public string Zeile5 { get; set; }

        [DataMember]
        public string Zeile6 { get; set; }

        [DataMember]
        public string Zeile7 { get; set; }

        [DataMember]
        public string Zeile8 { get; set; }

        [DataMember]
        public string Zeile9 { get; set; }

        [DataMember]
        public string Zeile10 { get; set; }

        [DataMember]
        public string Zeile11 { get; set; }

        [DataMember]
        public string Zeile12 { get; set; }

        [DataMember]
        public string Zeile13 { get; set; }

        [DataMember]
        public string Zeile14 { get; set; }

        /// <summary>
        /// Zeile1 is always part of the result. Zeile2 is appended only when both Zeile0 and Zeile2
        /// hold a salutation such as Frau, Herr or Herrn; a null Zeile0 or Zeile2 holds none.
        /// </summary>
        public string Name
        {
            get
            {
                //Wenn Zeile 0 gefüllt -> in der Zeile 0/1/2-Method werden verschiedene Zeilen zurückgegeben
                if (Zeile0?.ToLower() == "frau" |
                    Zeile0?.ToLower() == "herr" |
                    Zeile0?.ToLower() == "herrn")
                {
                    //Herr, Herrn, Frau
                    //Teilweise steht in Zeile2 auch nochmal Herr.
                    if (Zeile2?.ToLower() == "frau" |
                        Zeile2?.ToLower() == "herr" |
                        Zeile2?.ToLower() == "herrn")
                        return Zeile1 + " " + Zeile2;
                    else
                        return Zeile1;
                }
                else
                {
                    // When Zeile0 is anything other than Frau, Herr or Herrn, only Zeile1 is
                    // returned.
                    return Zeile1;
                }
            }
        }
    }
}
