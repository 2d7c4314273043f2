/*
 * Pairs a timestamp with a user name; the parameterless constructor serves deserialization and the
 * two-argument one fills both fields directly.
 */
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    public class ErstellerBearbeiter
    {
        [DataMember]
        public DateTime Datum { get; set; }

        [DataMember]
        public string BenutzerName { get; set; }

        public ErstellerBearbeiter()
        {

        }

        public ErstellerBearbeiter(DateTime Datum, string Benutzername)
        {
            this.Datum = Datum;
            BenutzerName = Benutzername;
        }
    }
}
