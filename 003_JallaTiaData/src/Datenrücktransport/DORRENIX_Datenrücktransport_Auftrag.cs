/*
 * Carries an order and its free parameters as serialised byte arrays, together with their origin.
 * The two-argument constructor fills both arrays through each object's AsByte method. The
 * parameterless constructor leaves both arrays null and Herkunft at its default value.
 */
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;
using JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter;
using System.Runtime.Serialization;
using System.Text.Json;

namespace JallaTia.Data.Datenrücktransport
{
    [DataContract]
    public class DORRENIX_Datenrücktransport_Auftrag
    {

        public DORRENIX_Datenrücktransport_Auftrag()
        {
        }

        public DORRENIX_Datenrücktransport_Auftrag(DORRENIX_Freieparameter Parameter, DORRENIX_Auftrag Auftrag)
        {
            this.Parameter = Parameter.AsByte();
            this.Auftrag = Auftrag.AsByte();
        }


        [DataMember]
        public eDatenrücktransportHerkuft Herkunft { get; set; }

        [DataMember]
        public byte[] Auftrag { get; set; }


        [DataMember]
        public byte[] Parameter { get; set; }
    }
}
