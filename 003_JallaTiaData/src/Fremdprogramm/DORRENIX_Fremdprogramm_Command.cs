/*
 * Data-contract command object carrying a base address, a user token and a DORRENIX_Auftrag;
 * AsJson returns the bytes the inherited AsByte produces for this instance, decoded as UTF-8 text.
 */
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.JsonDB;

using System;
using System.Runtime.Serialization;
using System.Text;

namespace JallaTia.Data.Fremdprogramm
{
    [Serializable, DataContract]
    public class DORRENIX_Fremdprogramm_Command : JsonDatenSpeicherung
    {

        [DataMember]
        public string PririlorBaseAdress { get; set; }

        [DataMember]
        public string UserToken { get; set; }

        [DataMember]
        public DORRENIX_Auftrag Auftrag { get; set; }


        public string AsJson()
        {
            return Encoding.UTF8.GetString(AsByte(this));
        }


    }
}
