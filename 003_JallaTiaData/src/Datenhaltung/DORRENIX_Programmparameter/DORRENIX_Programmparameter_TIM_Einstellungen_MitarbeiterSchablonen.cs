/*
 * Holds a set of up to five user references, an office vehicle, a private vehicle reference and a
 * sort position, keyed by Bezeichnung. Only the key strings and plain values are data members.
 * Each object-valued property resolves its key through the referenced type's LoadByPrimärschlüssel
 * on every get, and on set stores the passed object's Primärschlüssel. A null or whitespace key
 * skips the lookup and reads as null; assigning null clears the key.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using LiteDB;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter
{
    [DataContract]
    public class DORRENIX_Programmparameter_TIM_Einstellungen_MitarbeiterSchablonen : iDORRENIXPrimärschlüssel
    {
        public override string ToString()
        {
            return Bezeichnung;
        }

        #region Members

        /// <summary>
        /// Derived from Bezeichnung and excluded from JSON, so renaming changes the key.
        /// </summary>
        [JsonIgnore]
        public string Primärschlüssel => Bezeichnung;
        [DataMember]
        public string Bezeichnung { get; set; }


        /// <summary>
        /// Persisted key for the first user. Mitarbeiter1 reads and writes it, and the same pattern
        /// repeats for slots 2 to 5.
        /// </summary>
        [DataMember]
        public string MitarbeiterSchlüssel1 { get; set; }
        /// <summary>
        /// Not cached: each read calls LoadByPrimärschlüssel again, so callers that need the object
        /// repeatedly should hold the result.
        /// </summary>
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer Mitarbeiter1
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MitarbeiterSchlüssel1))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(MitarbeiterSchlüssel1);
                else
                    return null;
            }
            // Only value.Primärschlüssel is kept, not the object itself. A later read returns
            // whatever LoadByPrimärschlüssel yields for that key.
            set
            {
                if (value != null)
                {
                    MitarbeiterSchlüssel1 = value.Primärschlüssel;
                }
                else
                {
                    MitarbeiterSchlüssel1 = null;
                }
            }
        }

        /// <summary>
        /// Second user key, resolved and written by Mitarbeiter2 exactly as in slot 1.
        /// </summary>
        [DataMember]
        public string MitarbeiterSchlüssel2 { get; set; }
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer Mitarbeiter2
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MitarbeiterSchlüssel2))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(MitarbeiterSchlüssel2);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    MitarbeiterSchlüssel2 = value.Primärschlüssel;
                }
                else
                {
                    MitarbeiterSchlüssel2 = null;
                }
            }
        }

        [DataMember]
        public string MitarbeiterSchlüssel3 { get; set; }
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer Mitarbeiter3
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MitarbeiterSchlüssel3))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(MitarbeiterSchlüssel3);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    MitarbeiterSchlüssel3 = value.Primärschlüssel;
                }
                else
                {
                    MitarbeiterSchlüssel3 = null;
                }
            }
        }

        [DataMember]
        public string MitarbeiterSchlüssel4 { get; set; }
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer Mitarbeiter4
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MitarbeiterSchlüssel4))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(MitarbeiterSchlüssel4);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    MitarbeiterSchlüssel4 = value.Primärschlüssel;
                }
                else
                {
                    MitarbeiterSchlüssel4 = null;
                }
            }
        }

        /// <summary>
        /// Fifth and last slot; the class holds no list, so another reference would need another
        /// key and property pair.
        /// </summary>
        [DataMember]
        public string MitarbeiterSchlüssel5 { get; set; }
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer Mitarbeiter5
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(MitarbeiterSchlüssel5))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(MitarbeiterSchlüssel5);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    MitarbeiterSchlüssel5 = value.Primärschlüssel;
                }
                else
                {
                    MitarbeiterSchlüssel5 = null;
                }
            }
        }

        /// <summary>
        /// Office vehicle key, resolved against
        /// DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug rather than the user type.
        /// </summary>
        [DataMember]
        public string BüroFahrzeugSchlüssel { get; set; }
        [JsonIgnore]
        public DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug BüroFahrzeug
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(BüroFahrzeugSchlüssel))
                    return DORRENIX_Programmparameter_TIM_Einstellungen_Fahrzeug.LoadByPrimärschlüssel(BüroFahrzeugSchlüssel);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    BüroFahrzeugSchlüssel = value.Primärschlüssel;
                }
                else
                {
                    BüroFahrzeugSchlüssel = null;
                }
            }
        }
        /// <summary>
        /// Persisted key for privatFahrzeug, which applies the same null and blank rules as the
        /// other slots.
        /// </summary>
        [DataMember]
        public string privatFahrzeugSchlüssel { get; set; }
        /// <summary>
        /// This key is resolved against DORRENIX_Programmparameter_GEORG_Benutzer, not the vehicle type,
        /// so the stored value has to be a user key.
        /// </summary>
        [JsonIgnore]
        public DORRENIX_Programmparameter_GEORG_Benutzer privatFahrzeug
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(privatFahrzeugSchlüssel))
                    return DORRENIX_Programmparameter_GEORG_Benutzer.LoadByPrimärschlüssel(privatFahrzeugSchlüssel);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    privatFahrzeugSchlüssel = value.Primärschlüssel;
                }
                else
                {
                    privatFahrzeugSchlüssel = null;
                }
            }
        }
        /// <summary>
        /// Plain integer for ordering; nothing in this class reads it.
        /// </summary>
        [DataMember]
        public int Sortierung { get; set; }


        #endregion

    }
}
