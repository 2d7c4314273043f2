/*
 * Models a nested run schedule: a Seite holds Spalten, each Spalte holds Aufgaben, and each
 * Aufgabe pairs two Feld entries. The Wert strings of those two entries drive the task's heading
 * and its display colour. All classes are plain data contracts. The only logic lives in the two
 * read-only Aufgabe properties, which tolerate either Feld being null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Ablaufdaten
{
    [DataContract()]
    [Serializable()]
    public class DORRENIX_Ablaufdaten_Seite
    {
        [DataMember]
        public string Bezeichnung { get; set; }

        [DataMember]
        public List<DORRENIX_Ablaufdaten_Spalte> Spalten { get; set; } = new List<DORRENIX_Ablaufdaten_Spalte>();

        public override string ToString()
        {
            // Returns null when Bezeichnung was never set.
            return Bezeichnung;
        }
    }

    [DataContract()]
    [Serializable()]
    public class DORRENIX_Ablaufdaten_Spalte
    {
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string Bezeichnung { get; set; }

        [DataMember]
        public List<DORRENIX_Ablaufdaten_Aufgabe> Aufgaben { get; set; } = new List<DORRENIX_Ablaufdaten_Aufgabe>();
    }

    [DataContract()]
    [Serializable()]
    public class DORRENIX_Ablaufdaten_Aufgabe
    {
        [DataMember]
        public int Index { get; set; }

        //Feld 1 oben
        [DataMember]
        public DORRENIX_Ablaufdaten_Feld Feld1 { get; set; } = new DORRENIX_Ablaufdaten_Feld();

        //Feld 2 unten
        [DataMember]
        public DORRENIX_Ablaufdaten_Feld Feld2 { get; set; } = new DORRENIX_Ablaufdaten_Feld();

        /// <summary>
        /// Not a data member; derived on each read from Feld1 first, then Feld2, then the fixed
        /// text "unbekannt" when both are null.
        /// </summary>
        public string Überschrift
        {
            get
            {
                if (Feld1 != null)
                {
                    return Feld1.Überschrift;
                }
                else if (Feld2 != null)
                {
                    return Feld2.Überschrift;
                }
                else
                {
                    return "unbekannt";
                }
            }
        }

        /// <summary>
        /// With both fields present, a filled Feld2 gives (132,255,132), else a filled Feld1 gives
        /// (255,255,131), else (255,194,131). With only Feld1 present, a blank Wert gives
        /// (255,194,131) and a filled one gives (132,255,132).
        /// </summary>
        public System.Drawing.Color Farbe
        {
            get
            {
                if (Feld1 != null & Feld2 != null)
                {
                    if (!string.IsNullOrWhiteSpace(Feld2.Wert))
                    {
                        return (System.Drawing.Color.FromArgb(132, 255, 132));
                    }
                    else if (!string.IsNullOrWhiteSpace(Feld1.Wert))
                    {
                        return System.Drawing.Color.FromArgb(255, 255, 131);
                    }
                    else
                    {
                        return System.Drawing.Color.FromArgb(255, 194, 131);
                    }
                }
                else if (Feld1 != null)
                {
                    if (string.IsNullOrWhiteSpace(Feld1.Wert))
                    {
                        return System.Drawing.Color.FromArgb(255, 194, 131);
                    }
                    else
                    {
                        return System.Drawing.Color.FromArgb(132, 255, 132);
                    }
                }
                else
                {
                    // Reached whenever Feld1 is null, even if Feld2 is set, so such a task gets
                    // Color.Empty.
                    return System.Drawing.Color.Empty;
                }
            }
        }
    }

    [DataContract()]
    [Serializable()]
    public class DORRENIX_Ablaufdaten_Feld
    {
        [DataMember]
        public string Beschreibung { get; set; } = "";

        [DataMember]
        public string Überschrift { get; set; } = "";

        [DataMember]
        public string Feldname { get; set; } = "";

        /// <summary>
        /// Starts as an empty string, but the setter accepts null, which the IsNullOrWhiteSpace
        /// checks in Farbe treat as blank.
        /// </summary>
        private string _Wert = "";

        [DataMember]
        public string Wert
        {
            get { return _Wert; }
            set { _Wert = value; }
        }
    }
}
