/*
 * Data contracts for a login name with password and for a user token, each serialized only through
 * its DataMember properties.
 */
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Login
{
    [DataContract]
    public class DORRENIX_Anmeldedaten
    {
        [DataMember]
        public string Login { get; set; }
        [DataMember]
        public string Passwort { get; set; }

    }
    [DataContract]
    public class DORRENIX_Usertoken
    {
        [DataMember]
        public string Token { get; set; }
    }
}
