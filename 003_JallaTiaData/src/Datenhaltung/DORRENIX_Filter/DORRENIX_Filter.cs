/*
 * Data contract for a saved filter: an ID, a favourite flag, a label and a folder string.
 */
using IXRITRA.Logging;
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Filter
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Filter
    {
        #region Members
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public bool Favorit { get; set; }
        [DataMember]
        public string Bezeichnung { get; set; }
        [DataMember]
        public string Ordner { get; set; }
        #endregion
    }
}
