/*
 * Holds a label, an Art string and a sort position, and uses the label as its key.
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
    public class DORRENIX_Programmparameter_TIM_Einstellungen_Tätigkeit : iDORRENIXPrimärschlüssel
    {
        [DataMember]
        public string Bezeichnung { get; set; }
        [DataMember]
        public string Art { get; set; }

        [DataMember]
        public int Sortierung { get; set; }

        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Derived from Bezeichnung and left out of JSON, so renaming changes the key.
        /// </summary>
        [JsonIgnore]
        public string Primärschlüssel => Bezeichnung;
    }
}
