/*
 * One time-account booking for a user: an attendance or pause interval with a start and an
 * optional end, plus read-only helpers that compute its length and a display label.
 */
using System;
using System.Runtime.Serialization;

namespace JallaTia.Data.TIM.Zeitkonto
{
    [Serializable, DataContract]
    public class ZeitkontoEintrag
    {
        [DataMember]
        public Int32 Id { get; set; }

        [DataMember]
        public Int32 BenutzerId { get; set; }

        [DataMember]
        public DateTime Start { get; set; }

        /// <summary>
        /// Null means the interval is still open.
        /// </summary>
        [DataMember]
        public DateTime? Ende { get; set; }

        [DataMember]
        public eZeitArt Tätigkeit { get; set; }

        [DataMember]
        public int Pause { get; set; } = 0;


        /// <summary>
        /// Returns null when Start is unset (DateTime.MinValue) or Ende is null; for Start 08:00
        /// and Ende 12:15 the result is 4:15.
        /// </summary>
        public TimeSpan? GetZeitSpanne()
        {
            TimeSpan? Zeitspanne = default;
            if (this.Start > DateTime.MinValue)
            {
                if (this.Ende != null)
                {
                    Zeitspanne = this.Ende.Value.Subtract(this.Start);
                }
            }
            return Zeitspanne;
        }



        public string Dauer
        {
            get
            {
                if (this.Start > DateTime.MinValue)
                {
                    if (this.Ende != null)
                    {
                        return this.Ende.Value.Subtract(this.Start).ToString(@"hh\:mm");
                    }
                    else
                    {
                        // An open entry shows the time elapsed so far, prefixed with ">=" because
                        // it keeps growing.
                        return ">=" + DateTime.Now.Subtract(this.Start).ToString(@"hh\:mm");
                    }
                }
                return string.Empty;
            }
        }
        public string TätigkeitBezeichnung
        {
            get
            {
                switch (Tätigkeit)
                {
                    case eZeitArt.Anwesendheit:
                        return "Anwesend";
                    case eZeitArt.Pause:
                        return "Pause";
                    // Any value other than the two handled kinds yields "unbekannt".
                    default:
                        return "unbekannt";
                }
            }
        }


    }
}
