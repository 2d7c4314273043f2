/*
 * Holds a photo of an order. The constructor reads the name, creation time and optionally the
 * bytes from a file path. Laden and AsByte convert to and from a byte array through
 * JsonDatenSpeicherung. InDenPapierkorbVerschieben moves the file into a Papierkorb folder beside
 * it; Pfad is not a data member, so it must be set on this instance first.
 */
using JallaTia.Data.Datenhaltung.JsonDB;
using Serilog;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Auftrags_Foto
    {
        [NonSerialized]
        internal static readonly ILogger log = Log.ForContext<DORRENIX_Auftrags_Foto>();

        [DataMember]
        public byte[] Daten { get; set; }

        [DataMember]
        public DateTime CreationTimeUtc { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AuftragsNrIntern { get; set; }

        public string Pfad { get; set; }

        public DORRENIX_Auftrags_Foto()
        {

        }

        public DORRENIX_Auftrags_Foto(string AuftragsNrIntern, string Pfad, bool MitDatenLaden)
        {
            this.Pfad = Pfad;

            // With false, Daten stays null and only metadata is read; a missing file makes
            // ReadAllBytes throw.
            if (MitDatenLaden)
            {
                Daten = System.IO.File.ReadAllBytes(Pfad);
            }

            this.AuftragsNrIntern = AuftragsNrIntern;

            Name = System.IO.Path.GetFileName(Pfad);

            CreationTimeUtc = (System.IO.File.GetCreationTimeUtc(Pfad));
        }

        //Statische Methode für Laden des Fotos
        public static DORRENIX_Auftrags_Foto Laden(byte[] b)
        {
            return JsonDatenSpeicherung.FromByte<DORRENIX_Auftrags_Foto>(ref b);
        }

        public byte[] AsByte()
        {
            return JsonDatenSpeicherung.AsByte<DORRENIX_Auftrags_Foto>(this);
        }

        public void InDenPapierkorbVerschieben()
        {
            log.Debug("InDenPapierkorbVerschieben");

            var PapierkorbPfad = Path.Combine(Path.GetDirectoryName(Pfad), "Papierkorb");
            if (!Directory.Exists(PapierkorbPfad))
            {
                Directory.CreateDirectory(PapierkorbPfad);
            }

            log.Debug("Papierkob-Pfad " + PapierkorbPfad);

            // The tick suffix keeps repeated deletions of the same name apart: Foto.jpg at tick
            // 123 becomes Foto_123.jpg. The name comes from Name, not from Pfad.
            string Zieldateiname = Path.GetFileNameWithoutExtension(Name) + "_" + DateTime.Now.Ticks.ToString() + Path.GetExtension(Name);

            Zieldateiname = Path.Combine(PapierkorbPfad, Zieldateiname);

            log.Information("Verschiebe Foto " + Pfad + " nach " + Zieldateiname);

            // Throws if Pfad no longer exists or if the target already exists.
            File.Move(Pfad, Zieldateiname);
        }
    }
}
