/*
 * Holds a single label, Bezeichnung, that also serves as the key.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using LiteDB;
using System;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter
{
    [Serializable]
    [DataContract]
    public class DORRENIX_Programmparameter_Vermessungsstelle : iDORRENIXPrimärschlüssel
    {
        public override string ToString()
        {
            return Bezeichnung;
        }


        #region Members
        /// <summary>
        /// Excluded from JSON; Bezeichnung defaults to "", so a new instance has an empty rather
        /// than null key and ToString.
        /// </summary>
        [JsonIgnore]
        public string Primärschlüssel => Bezeichnung;
        [DataMember]
        public string Bezeichnung { get; set; } = "";

        #endregion

    }
}
