/*
 * A timeline entry of the time clock: an order, a pause, or the start or end of a day, bound to
 * the UI through change notifications. Newtonsoft serializes it opt-in, so only [JsonProperty]
 * members are written. The JsonIgnore attributes come from System.Text.Json and do not change
 * that. Setting StartZeit or StopZeit recomputes the Dauer text and announces the formatted time.
 * The icon, colour and linked order are worked out on each read, and the order is found in
 * DATEN.alleAufträge by AuftragsnummerIntern.
 */
using System;
using System.Drawing;
using System.Linq;

using IXRITRA.Funktionen.MVVM;

using JallaTia.Data;
using JallaTia.Data.Datenhaltung;
using JallaTia.Data.Datenhaltung.DORRENIX_Auftrag;

using static JallaTia.Konstanten;

using Newtonsoft.Json;
using System.Text.Json.Serialization;

using Xamarin.Forms;

using Color = System.Drawing.Color;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;

namespace JallaTia.Klassen.Stechuhr
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ZeitstrahlItem : gsBindableBase
    {
        public enum eTyp
        {
            Auftrag = 0,
            Pause,
            TagesStartStop,
        }

        [JsonProperty]
        public eTyp Typ { get; set; }

        string _Text = "";
        [JsonProperty]
        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                SetProperty(ref _Text, value);
            }
        }

        [JsonIgnore]
        public ImageSource ImageSource => ImageSource.FromFile(Grafik);

        [JsonProperty]
        public string AuftragsnummerIntern { get; set; }

        [JsonIgnore]
        public Color AufArtfarbe
        {
            get
            {
                DORRENIX_Auftrag? auftrag = GetAuftrag();
                if (auftrag != null)
                {
                    return auftrag.Farbe;
                }
                return Color.Transparent;
            }
        }

        [JsonProperty]
        public bool MitZeiterfassung { get; set; } = true;

        [JsonIgnore]
        public string Grafik
        {
            get
            {
                // The icon depends on Text, not on Typ. An order entry whose Text equals the start
                // label shows the start icon.
                switch (this.Text)
                {
                    case Stechuhr.constStartBezeichnung:
                        return Konstanten.Icons.Start.Farbig;
                    case Stechuhr.constEndeBezeichnung:
                        return Konstanten.Icons.Stop.Farbig;
                    case Stechuhr.constPause:
                        return Konstanten.Icons.Pause.Farbig;
                    default:
                        return Konstanten.Icons.Auftrag.Farbig;
                }
            }
        }

        string _Beschreibung = "";
        [JsonProperty]
        public string Beschreibung
        {
            get
            {
                return _Beschreibung;
            }
            set
            {
                SetProperty(ref _Beschreibung, value);
            }
        }

        /// <summary>
        /// The custom format "hh\:mm" prints only the hours component, so a span of 1.02:05 shows
        /// as "02:05".
        /// </summary>
        [JsonIgnore]
        public string FormatierteStartZeit => StartZeit.ToString("hh\\:mm");

        [JsonIgnore]
        public string FormatierteStopZeit => StopZeit.ToString("hh\\:mm");

        TimeSpan _StartZeit = TimeSpan.Zero;
        [JsonProperty]
        public TimeSpan StartZeit
        {
            get
            {
                return _StartZeit;
            }
            set
            {
                // The duration and formatted time are updated only when SetProperty reports that
                // the value changed.
                if (SetProperty(ref _StartZeit, value))
                {
                    DauerBerechnen();
                    RaisePropertyChanged(nameof(FormatierteStartZeit));
                }
            }
        }

        TimeSpan _StopZeit = TimeSpan.Zero;
        [JsonProperty]
        public TimeSpan StopZeit
        {
            get
            {
                return _StopZeit;
            }
            set
            {
                if (SetProperty(ref _StopZeit, value))
                {
                    DauerBerechnen();
                    RaisePropertyChanged(nameof(FormatierteStopZeit));
                }

            }
        }

        string _Dauer = "";
        [JsonIgnore]
        public string Dauer
        {
            get
            {
                return _Dauer;
            }
        }

        public event EventHandler? evntUpdate;

        string _TIM_Tätigkeit = "";

        [JsonProperty]
        public string TIM_Tätigkeit
        {
            get
            {
                return _TIM_Tätigkeit;
            }
            set
            {
                if (_TIM_Tätigkeit is null)
                {
                    _TIM_Tätigkeit = "";
                }

                // Notifies listeners only when the new text differs from the stored one.
                if (!value.Equals(_TIM_Tätigkeit))
                {
                    _TIM_Tätigkeit = value;
                    RaisePropertyChanged(nameof(TIM_Tätigkeit));
                }

            }
        }

        public ZeitstrahlItem()
        { }

        public ZeitstrahlItem(eTyp Art)
        {
            this.Typ = Art;
        }

        void DauerBerechnen()
        {
            // A time of exactly zero counts as unset, so the earlier Dauer text stays until both
            // times are positive. From 08:00 to 09:29:40 the difference is 89.67 minutes, shown as
            // "90" plus the short minute unit. Math.Round rounds halves to even (88.5 gives 88),
            // and a stop before the start gives a negative value.
            if (StartZeit > TimeSpan.Zero && StopZeit > TimeSpan.Zero)
            {
                string Ausgabe;

                var Diff = StopZeit - StartZeit;
                Ausgabe = Math.Round(Diff.TotalMinutes, 0).ToString() + " " + Texte.Einheit_MinutenKurz;

                SetProperty(ref _Dauer, Ausgabe, nameof(Dauer));
            }

        }

        public TimeSpan ZeitZumSortieren()
        {
            // An entry with only a stop time, such as a day end, is sorted by that stop time.
            if (StartZeit > TimeSpan.Zero)
                return StartZeit;
            else
                return StopZeit;
        }

        public void Update()
        {
            // Raises evntUpdate with this item as sender and null event arguments.
            evntUpdate?.Invoke(this, null);
        }

        public DORRENIX_Auftrag? GetAuftrag()
        {
            // Only order entries look up an order, and the first one with the same internal number
            // is returned.
            if (Typ == eTyp.Auftrag)
            {
                DORRENIX_Auftrag? Auftrag = DATEN.alleAufträge.Where(a => a.AuftragsnummerIntern == AuftragsnummerIntern).FirstOrDefault();

                if (Auftrag != null)
                {
                    return Auftrag;
                }

                return null;
            }
            else
                return null;

        }
    }
}
