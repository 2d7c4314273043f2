/*
 * Stores a vehicle with an id, a label and its odometer log, and derives the current reading from
 * that log. After deserialization a null KmEinträge is replaced by an empty list, so KmStand can
 * enumerate it without a null check.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using IXRITRA.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Fahrtenbuch
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Fahrzeug : JsonDatenSpeicherung, After_Json_DeserializeObject, Before_Json_SerializeObject
    {
        public void After_DeserializeObject()
        {
            if (KmEinträge == null)
            {
                KmEinträge = new List<DORRENIX_Kilometereintrag>();
            }
        }

        public void Before_SerializeObject()
        {
        }

        #region Members
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Bezeichnung { get; set; }

        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Returns the reading of the entry with the latest Datum, regardless of list order. An
        /// entry of 12450 with a later Datum beats 12000 with an earlier one, even if 12000 is
        /// listed last. On equal dates the later-listed entry wins, and an empty log gives 0.
        /// </summary>
        public int KmStand => KmEinträge.OrderBy(x => x.Datum).Select(x => x.KmStand).LastOrDefault();

        [DataMember]
        public List<DORRENIX_Kilometereintrag> KmEinträge { get; set; } = new List<DORRENIX_Kilometereintrag>();
        #endregion

        #region Subklasse: DORRENIX_Kilometereintrag
        [Serializable]
        [DataContract]
        public class DORRENIX_Kilometereintrag : JsonDatenSpeicherung
        {
            [DataMember]
            public int Id { get; set; }
            [DataMember]
            public DateTime Datum { get; set; }
            [DataMember]
            public int KmStand { get; set; }
        }
        #endregion

    }
}
