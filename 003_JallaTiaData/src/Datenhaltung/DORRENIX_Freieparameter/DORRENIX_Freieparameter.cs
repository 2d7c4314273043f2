/*
 * Keeps free-form settings as one LiteDB document per eSchalter key, with the value stored as a
 * string, and converts values back to the requested type on read. Datenladen must run first, since
 * every other member works on the collection it assigns. GetWert and SetWert locate an item by its
 * Schalter, and the typed properties wrap them with fixed keys and defaults. AsByte exports all
 * stored pairs.
 */
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb;
using IXRITRA.Logging;
using LiteDB;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace JallaTia.Data.Datenhaltung.DORRENIX_Freieparameter
{
    [Serializable]
    public class DORRENIX_Freieparameter
    {
        private ILogger logger = SerilogExtension.Logger.ForContext<DORRENIX_Freieparameter>();
        ILiteCollection<DORRENIX_FreieparameterItem> _tblItems;

        public void Datenladen(GsLiteDatabase liteDatabase)
        {
            this._tblItems = liteDatabase.GetCollection<DORRENIX_FreieparameterItem>();            
        }

        #region ToByte

        /// <summary>
        /// Collects every item into a dictionary keyed by Schalter and passes it to
        /// JsonDatenSpeicherung.AsByte. Dictionary.Add throws if two stored items share a Schalter;
        /// SetWert avoids that by updating the first match instead of inserting.
        /// </summary>
        public byte[] AsByte()
        {
            Dictionary<eSchalter, object> werte = new Dictionary<eSchalter, object>();

            var items = _tblItems.FindAll();
            foreach (var item in items)
                werte.Add(item.Schalter, item.Value);

            return JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.AsByte(werte);
        }
        #endregion

        #region FreieParameter
        #region Get Freie Parameter
        /// <summary>
        /// A missing item yields DefaultWert; otherwise conversion and its fallbacks are left to
        /// DORRENIX_FreieparameterItem.GetWert.
        /// </summary>
        public T GetWert<T>(eSchalter Schalter, T DefaultWert)
        {
            DORRENIX_FreieparameterItem itm = _tblItems.Query().Where(x => x.Schalter == Schalter).FirstOrDefault();

            if (itm == null)
            {
                return DefaultWert;
            }
            return itm.GetWert(DefaultWert);
        }
        #endregion
        #region Set Freie Parameter
        /// <summary>
        /// Reuses the first stored item for Schalter or creates one, then stores Wert.ToString()
        /// and upserts. A bool is kept as "True" or "False" and an int as its decimal text, which
        /// GetWert converts back.
        /// </summary>
        public void SetWert<t>(eSchalter Schalter, t Wert)
        {
            DORRENIX_FreieparameterItem itm = _tblItems.Query().Where(x => x.Schalter == Schalter).FirstOrDefault();

            if (itm == null)
            {
                itm = new DORRENIX_FreieparameterItem();
            }

            itm.Schalter = Schalter;

            itm.Value = Wert.ToString();

            _tblItems.Upsert(itm);
        }
        #endregion
        #endregion
        #region Erweiterung Funktionen

        public int ZuletztGewählterZeitkontoAnwender
        {
            get
            {
                return GetWert(eSchalter.ZuletztGewählterZeitkontoAnwender, 0);
            }
            set
            {
                SetWert(eSchalter.ZuletztGewählterZeitkontoAnwender, value);
            }
        }

        /// <summary>
        /// Reads as true while no value is stored; NächstenTachoStandVorschlagen uses the same
        /// default.
        /// </summary>
        public bool NachStartStopKilometerabfragen
        {
            get
            {
                return GetWert(eSchalter.NachStartStopKilometerabfragen, true);
            }
            set
            {
                SetWert(eSchalter.NachStartStopKilometerabfragen, value);
            }
        }

        public bool NächstenTachoStandVorschlagen
        {
            get
            {
                return GetWert(eSchalter.NächstenTachoStandVorschlagen, true);
            }
            set
            {
                SetWert(eSchalter.NächstenTachoStandVorschlagen, value);
            }
        }

        public int HöchsterEingetragenerTachoStand
        {
            get
            {
                return GetWert(eSchalter.HöchsterEingetragenerTachoStand, 0);
            }
            set
            {
                SetWert(eSchalter.HöchsterEingetragenerTachoStand, value);
            }
        }

        /// <summary>
        /// Reads the five crew slots, drops null, empty or whitespace ones and keeps slot order, so
        /// names in slots 1 and 3 only give a two-element list. There is no setter here.
        /// </summary>
        public IEnumerable<string> Mitarbeiter
        {
            get
            {
                return new List<string>()
                {
                    GetWert<string>(eSchalter.AußendienstTrupp_Mitarbeiter1,null),
                    GetWert<string>(eSchalter.AußendienstTrupp_Mitarbeiter2,null),
                    GetWert<string>(eSchalter.AußendienstTrupp_Mitarbeiter3,null),
                    GetWert<string>(eSchalter.AußendienstTrupp_Mitarbeiter4,null),
                    GetWert<string>(eSchalter.AußendienstTrupp_Mitarbeiter5,null),
                }.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
        }

        public string Fahrzeug
        {
            get
            {
                return GetWert<string>(eSchalter.AußendienstTrupp_Fahrzeug, null);
            }
            set
            {
                SetWert(eSchalter.AußendienstTrupp_Fahrzeug, value);
            }
        }

        #endregion
    }

    /// <summary>
    /// One stored setting: Schalter is the lookup key and Value holds the text form.
    /// </summary>
    [Serializable]
    public class DORRENIX_FreieparameterItem
    {
        public int Id { get; set; }
        public eSchalter Schalter { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// A null Value gives DefaultWert. For int, "42" parses to 42, while "abc" fails TryParse,
        /// falls through to Convert.ChangeType, throws FormatException and ends in DefaultWert.
        /// Other types go straight to Convert.ChangeType, with the same fallback on any exception.
        /// </summary>
        public T GetWert<T>(T DefaultWert)
        {
            if (Value == null)
                return DefaultWert;

            try
            {
                if (typeof(T) == typeof(int))
                {
                    if (Int32.TryParse(Value, out int i))
                    {
                        return (T)Convert.ChangeType(i, typeof(T));
                    }

                }
                else if (typeof(T) == typeof(string))
                {
                    if (Value == null)
                    {
                        return DefaultWert;
                    }

                    return (T)Convert.ChangeType(Value, typeof(T));
                        
                }
                    
                return (T)Convert.ChangeType(Value, typeof(T));
            }
            catch (Exception ex)
            {
                return DefaultWert;
            }

        }
    }
}
