/*
 * Holds one mobile time-sheet entry for an order (Auftrag), with its driven distance and material
 * use, as bindable objects that raise change notifications through gsBindableBase and serialize
 * through DataContract. Work time is kept in two forms, clock times (StartZeit/EndZeit) and a
 * duration (Stunden/Minuten). BerechneDauerAusUhrzeiten and ZeitFuerUebersicht derive the duration
 * from the clock times, and the hat… properties decide which form counts as entered. The string
 * properties ending in Interpretiert or Interpteriert parse user text into the numeric fields and
 * format it back. Distance is either one entered value or the difference of two odometer readings,
 * and materials are key/quantity pairs resolved through the program parameters.
 */
using System;
using System.Linq;

namespace JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel;

/// <summary>
/// Klasse zur Abwicklung der mobilen Stundenzettel-Verarbeitung.
/// </summary>
[System.Serializable]
[System.Runtime.Serialization.DataContract]
public class DORRENIX_TIM_Stundenzettel : IXRITRA.Funktionen.MVVM.gsBindableBase
{
    private TimeSpan _StartZeit;
    private TimeSpan _EndZeit;
    private string _TIM_Tätigkeit;
    private string _TIM_Tätigkeit_Bemerkung;

    /// <summary>
    /// Replaced by a fresh empty instance in Reset, so handlers that keep a reference to the old
    /// object do not see later changes.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public DORRENIX_TIM_Stundenzettel_Kilometer Fahrstrecke { get; set; } = new();

    [System.Runtime.Serialization.DataMember]
    public DORRENIX_TIM_Stundenzettel_Material_Verbrauch_Sammlung MaterialVerbrauche { get; set; } = new();

    /// <summary>
    /// Both material collections are serialized, but fürÜbersicht and GetAnzahlMaterialien on the
    /// collection class read only its non-umlaut list.
    /// </summary>
    [Obsolete("Umstellen auf Property ohne Umlautbezeichnung (Stand 29.07.2025)")]
    [System.Runtime.Serialization.DataMember]
    public DORRENIX_TIM_Stundenzettel_Material_Verbrauch_Sammlung MaterialVerbräuche { get; set; } = new();

    /// <summary>
    /// Raised last in Reset, after every field has been cleared, so handlers see the cleared state.
    /// </summary>
    public event ResetedEventHandler Reseted;
    public delegate void ResetedEventHandler(object sender);

    [System.Runtime.Serialization.DataMember]
    public decimal ZusätzlicheFahrzeit { get; set; }

    public enum eArtDerArbeit
    {
        AußendDienst,
        InnenDienst
    }

    public DORRENIX_TIM_Stundenzettel()
    {

    }

    /// <summary>
    /// Datum takes the current date and time of day. Only Datum.Date is combined with clock times
    /// later, so the time part is not used there.
    /// </summary>
    public DORRENIX_TIM_Stundenzettel(ref JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag Auftrag)
    {
        Datum = DateTime.Now;
        this.Auftrag = Auftrag;
    }

    [System.Runtime.Serialization.DataMember]
    public eArtDerArbeit ArtDerArbeit { get; set; } 

    /// <summary>
    /// Auftragsart, Auftragsnummer and Lage read Auftrag without a null check, so they need Auftrag
    /// set (the parameterless constructor leaves it null).
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Auftragsart
    {
        get
        {
            return Auftrag.AuftragsartenBezeichnung;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool hatNurDauerDefiniert
    {
        get
        {
            return !hatStartZeitUhrZeitDefiniert;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool hatZeitenOderStundenDefiniert
    {
        get
        {
            // Any positive duration counts as entered even when both clock times are zero, for
            // example Stunden 0 and Minuten 15.
            if (Stunden > 0 | Minuten > 0 | hatStartZeitUhrZeitDefiniert)
            {
                return true;
            }
            return false;
        }
    }

    public bool HatStartZeitAberKeineEndeZeit()
    {
        if (hatStartZeitUhrZeitDefiniert & ! hatEndUhrZeitDefiniert)
        { 
            return true; 
        }
        return false;
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool hatStartZeitUhrZeitDefiniert
    {
        get
        {
            // TimeSpan.Zero is read as "not set", so a start at exactly 00:00 counts only through
            // the fallback check below.
            if (StartZeit > TimeSpan.Zero & EndZeit > TimeSpan.Zero) { return true; }
            // Fallback: with an end time set, both hours and minutes above zero also count as a
            // start time, so 00:00 to 01:30 is true but 00:00 to 02:00 is false.
            if (EndZeit > TimeSpan.Zero & Stunden > 0 & Minuten > 0) {  return true; }

            return false;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool hatEndUhrZeitDefiniert
    {
        get
        {
            if (StartZeit > TimeSpan.Zero & EndZeit > TimeSpan.Zero) {  return true;  }
            // Any positive duration counts as an end, even with both clock times zero: Stunden 2
            // and Minuten 0 gives true.
            if (Stunden > 0 | Minuten > 0) { return true;  }

            return false;
        }
    }

    /// <summary>
    /// Clears the activity, clock times, value and distance. TIM_Tätigkeit_Bemerkung, Datum,
    /// Auftrag and the materials are kept.
    /// </summary>
    public void Reset()
    {
        Stunden = 0;
        Minuten = 0;
        TIM_Tätigkeit = string.Empty;
        UhrzeitReset();
        Wert = 0;
        Fahrstrecke = new();

        Stunden = 0;
        Minuten = 0;

        Reseted?.Invoke(this);
    }

    /// <summary>
    /// Sets the fields through the properties, so StartZeit and EndZeit change notifications fire.
    /// </summary>
    public void UhrzeitReset()
    {
        StartZeit = TimeSpan.Zero;
        EndZeit = TimeSpan.Zero;
    }

    /// <summary>
    /// Liefert das Datum des Stundenzettels mit der definierten Enduhrzeit.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public DateTime? getStartStopDatumUhrzeit
    {
        get
        {
            if(hatStartZeitUhrZeitDefiniert)
            {
                // Only the end time is added to the entry's date, so Datum on the 5th with EndZeit
                // 16:30 gives the 5th at 16:30. An end before the start does not move to the next
                // day here.
                return Datum.Date.Add(EndZeit);
            }
            return null;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string StartUhrZeit {

        // Uses only the Hours component, so days are dropped: a TimeSpan of 1 day 02:30 shows
        // "02:30".
        get { return (StartZeit.Hours).ToString().PadLeft(2, '0') + ":" + (StartZeit.Minutes).ToString().PadLeft(2, '0'); }

        set {
            // "7:5" becomes 07:05. Text without exactly one colon, such as "08:00:00", is ignored,
            // while a non-numeric part makes Convert.ToInt32 throw. The backing field is written
            // directly, so StartZeit's setter and its notification are bypassed.
            var parts = value.Split(':');
            if (parts.Length == 2)
            {
                _StartZeit = new TimeSpan(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), 0); 
            }
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string EndUhrZeit {

        get { return (EndZeit.Hours).ToString().PadLeft(2, '0') + ":" + (EndZeit.Minutes).ToString().PadLeft(2, '0'); }

        set
        {
            // Same parsing as StartUhrZeit: "25:00" gives one day and one hour, which the getter
            // shows as "01:00".
            var parts = value.Split(':');
            if(parts.Length == 2)
            {
                _EndZeit = new TimeSpan(Convert.ToInt32(parts[0]), Convert.ToInt32(parts[1]), 0);
            }
        }
    }

    [System.Runtime.Serialization.DataMember]
    public TimeSpan StartZeit {
        get => _StartZeit;
        set
        {
            _StartZeit = value;
            RaisePropertyChanged("StartZeit");
        }
    }

    [System.Runtime.Serialization.DataMember]
    public TimeSpan EndZeit {
        get => _EndZeit;
        set
        {
            _EndZeit = value;
            RaisePropertyChanged("EndZeit");
        }
    }

    public void BerechneDauerAusUhrzeiten()
    {
        // Without a start time both fields stay unchanged. When it applies, any entered duration
        // is overwritten.
        if(hatStartZeitUhrZeitDefiniert)
        {
            // Hours and Minutes take only those components of the difference, so days are dropped.
            // An end before the start counts as the next day: 22:00 to 01:30 yields 3 h 30 min.
            TimeSpan BerechneteDauer = EndZeit.Subtract(StartZeit);
            if (BerechneteDauer < TimeSpan.Zero) { BerechneteDauer = BerechneteDauer.Add(TimeSpan.FromDays(1)); }
            Stunden = BerechneteDauer.Hours;
            Minuten = BerechneteDauer.Minutes;
        }

    }

    /// <summary>
    /// Liefert oder setzt die Arbeitsaufzeichnung. Da keine Sekunden erwünscht sind, hier gar keine.
    /// </summary>
    private int _Stunde;

    [System.Runtime.Serialization.DataMember]
    public int Stunden { get { return _Stunde; } set { _Stunde = value; RaisePropertyChanged("Stunden"); } }

    [System.Text.Json.Serialization.JsonIgnore]
    public string StundenInterpretiert {
        get
        {
            // Pads to at least two digits: 7 shows "07", while 123 stays "123".
            return Stunden.ToString().PadLeft(2, '0');
        }
        set
        {
            // A number that does not parse leaves Stunden unchanged.
            int gelesen = Stunden;
            // There is no range check, so "-3" or "75" are stored as they are. The text property
            // raises its own notification because the Stunden setter does not.
            if (int.TryParse(value, out gelesen)) { Stunden = gelesen; }
            RaisePropertyChanged("StundenInterpretiert");
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string MinutenInterpretiert
    {
        get
        {
            return Minuten.ToString().PadLeft(2, '0');
        }
        set
        {
            // A number that does not parse leaves Minuten unchanged.
            int gelesen = Minuten;
            if (int.TryParse(value, out gelesen)) { Minuten = gelesen; }
            RaisePropertyChanged("MinutenInterpretiert");
        }
    }

    private int _Minuten;

    [System.Runtime.Serialization.DataMember]
    public int Minuten { get { return _Minuten; } set { _Minuten = value; RaisePropertyChanged("Minuten");  } }

    /// <summary>
    /// Vereinfachung für Einbindung aus und Übergabe an TimHandler
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string TIM_Tätigkeit { 
        // A null backing value is replaced by an empty string on read, so callers never receive
        // null here.
        get { if (_TIM_Tätigkeit == null) { _TIM_Tätigkeit = string.Empty; } return _TIM_Tätigkeit; }
        set { _TIM_Tätigkeit = value; RaisePropertyChanged("TIM_Tätigkeit"); }
    }

    /// <summary>
    /// Vereinfachung für Einbindung aus und Übergabe an TimHandler
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public string TIM_Tätigkeit_Bemerkung { 
        get { if (_TIM_Tätigkeit_Bemerkung == null) { _TIM_Tätigkeit_Bemerkung = string.Empty; } return _TIM_Tätigkeit_Bemerkung; }
        set { _TIM_Tätigkeit_Bemerkung = value; RaisePropertyChanged("TIM_Tätigkeit_Bemerkung"); }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string Auftragsnummer
    {
        get { return Auftrag.Auftragsnummer; }
    }

    /// <summary>
    /// Vereinfachung für Aufruf
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string Lage
    {
        get
        {
            // An entry that is null or only whitespace comes back as an empty string.
            string Wert = Auftrag.Stammdatenfelder[0].Wert;

            if (string.IsNullOrWhiteSpace(Wert))
            {
                Wert = "";
            }

            return Wert;
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string Zeit
    {
        get
        {
            // Hours are not padded and minutes are: Stunden 1 and Minuten 5 gives "1:05".
            return Convert.ToString(Stunden) + ":" + Minuten.ToString().PadLeft(2,'0');
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string ZeitFuerUebersicht
    {
        get
        {
            //Wenn wir Uhrzeiten haben und die Std. + Min. noch nicht berechnet:

            if(hatStartZeitUhrZeitDefiniert && Stunden == 0 &&  Minuten == 0) 
            {
                BerechneDauerAusUhrzeiten();
            }

            
            if ((Stunden > 0 || Minuten > 0))
            {
                // The date uses a two-digit year, so 3 March 2024 with 2 h 5 min reads "03.03.24 2
                // Std. 05 Min.".
                return Datum.ToString("dd.MM.yy") + " " + Convert.ToString(Stunden) + " Std. " + Minuten.ToString().PadLeft(2, '0') + " Min.";
            }
            return "-";
        }
    }

    public TimeSpan getZeitAlsZeitSpanne()
    {
        // The TimeSpan constructor carries over extra minutes, so Stunden 1 and Minuten 90 gives
        // 2:30.
        return new TimeSpan(Stunden, Minuten, 0);
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string Fotos
    {
        get
        {
            if(Auftrag != null)
            {
                string FotoPfad = Auftrag.FotoPfad;
                if (! string.IsNullOrWhiteSpace(FotoPfad))
                {
                    if(System.IO.Directory.Exists(FotoPfad))
                    {
                        // Counts only .jpg files directly in the order's photo folder, not in
                        // subfolders. Any missing folder, empty path or null order yields "0
                        // Fotos".
                        int FotoZaehler = System.IO.Directory.EnumerateFiles(FotoPfad, "*.jpg", System.IO.SearchOption.TopDirectoryOnly).Count();
                        if(FotoZaehler > 0)
                        {
                            if(FotoZaehler == 1)
                            {
                                return "1 Foto";
                            }
                            {
                                return FotoZaehler.ToString() + " Fotos";
                            }
                        }
                        return ("0 Fotos");
                    }
                    return ("0 Fotos");
                }
                return ("0 Fotos");
            }
            return ("0 Fotos");
        }
    }

    /// <summary>
    /// Diese Eigenschaft beschreibt, ob der Auftrag Änderungen aufweist, die an GL_TIM übermittelt werden sollten.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool AnGeorgUebergeben
    {
        get
        {
            
            // Any positive hours, minutes, value or distance counts. The description text and
            // materials play no part.
            if (Stunden > 0 | Minuten > 0 | Wert > 0 | Fahrstrecke.Strecke > 0)
            {
                return true;
            }
           
        return false;
        }
    }


    [System.Text.Json.Serialization.JsonIgnore]
    public JallaTia.Data.Datenhaltung.DORRENIX_Auftrag.DORRENIX_Auftrag Auftrag { get; set; } = null;

    private decimal _Wert;


    private DateTime _Datum;

    /// <summary>
    /// Liefert oder setzt den Wert.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public decimal Wert { get { return _Wert; } set { _Wert = value; RaisePropertyChanged("Wert"); } }

    [System.Text.Json.Serialization.JsonIgnore]
    public string WertInterpteriert
    {
        get
        {
            // Zero shows as empty text, so an unset value and a value of zero look the same in the
            // view.
            if (Wert == 0)
            {
                return string.Empty;
            }
            // The "C0" format shows currency in the current culture with no decimal places.
            return (Wert).ToString("C0");
        }
        set
        {
            decimal gelesen = Wert;
            // The currency text of the getter parses too; a failed parse sets Wert to zero.
            if (!decimal.TryParse(value, System.Globalization.NumberStyles.Currency, System.Globalization.CultureInfo.CurrentCulture, out gelesen))
            {
                gelesen = 0;
            }
            Wert = gelesen;
        }
    }

    /// <summary>
    /// Liefert oder setzt das Stundenzettel-Datum.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public DateTime Datum { get { return _Datum; } set { _Datum = value; RaisePropertyChanged("Datum");  } }
}

/// <summary>
/// Klasse für die Übergabe der Fahrstrecke.
/// </summary>
[System.Serializable()]
[System.Runtime.Serialization.DataContract]
public class DORRENIX_TIM_Stundenzettel_Kilometer : IXRITRA.Funktionen.MVVM.gsBindableBase
{
    private int _Strecke;
    private Koordinate _StopKoordinate;
    private Koordinate _StartKoordinate;
    private int _Tachostand1;
    private int _Tachostand2;

    /// <summary>
    /// Liefert oder setzt die Fahrstrecke. Sind beide Tachostände erfasst, wird deren Differenz geliefert.
    /// </summary>
    [System.Runtime.Serialization.DataMember]
    public int Strecke { get => istStreckePerTachostand() ? Tachostand2 - Tachostand1 : _Strecke; set => _Strecke = value; }

   
    [System.Runtime.Serialization.DataMember]
    public Koordinate StopKoordinate { get => _StopKoordinate; set => _StopKoordinate = value; }
    [System.Runtime.Serialization.DataMember]
    public Koordinate StartKoordinate { get => _StartKoordinate; set => _StartKoordinate = value; }

    /// <summary>
    /// True as soon as either odometer reading is zero.
    /// </summary>
    public bool istEinzelwertStrecke()
    {
        return ! istStreckePerTachostand();
    }


    public bool istStreckePerTachostand()
    {
        return Tachostand1 > 0 & Tachostand2 > 0;
    }


    public int getHöchstenTachostand()
    {
        // When the readings are equal, Tachostand2 is returned, which has the same value.
        if(Tachostand1 > Tachostand2) {  return Tachostand1;  }
        return Tachostand2;
    }

    /// <summary>
    /// Liefert oder setzt die KM.
    /// </summary> 
    [System.Runtime.Serialization.DataMember]
    public int Tachostand1 
    {
        get => _Tachostand1;
        set
        {
            _Tachostand1 = value;
            RaisePropertyChanged("Tachostand1");
            // KMInterpteriert is derived from both readings, so a change to either one also
            // refreshes that text.
            RaisePropertyChanged("KMInterpteriert");
            RaisePropertyChanged("Tachostand1Interpretiert");
        }
    }

    public string Tachostand1Interpretiert
    {
        get
        {
            if (Tachostand1 == 0)
            {
                return string.Empty;
            }
            // "N0" adds the current culture's thousands separators, so 12345 shows as "12,345 km"
            // in an English culture.
            return Tachostand1.ToString("N0") + " km";
        }
        set
        {
            // Only the literal "km" is removed; thousands separators parse, and a failed parse
            // clears the reading to zero.
            value = value.Trim().Replace("km", "");
            // Only the lowercase "km" is removed, so "12.000 KM" fails to parse and sets the
            // reading to zero.
            int gelesen = Tachostand1;
            if (!Int32.TryParse(value, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out gelesen))
            {
                gelesen = 0;
            }
            Tachostand1 = gelesen;
            RaisePropertyChanged("KMInterpteriert");
        }
    }


    [System.Runtime.Serialization.DataMember]
    public int Tachostand2
    {
        get => _Tachostand2;
        set
        {
            _Tachostand2 = value;
            RaisePropertyChanged("Tachostand2");
            RaisePropertyChanged("KMInterpteriert");
            RaisePropertyChanged("Tachostand2Interpretiert");
        }
    }

    public string Tachostand2Interpretiert
    {
        get
        {
            if (Tachostand2 == 0)
            {
                return string.Empty;
            }
            // Formatted as in Tachostand1Interpretiert, and the text is empty when the reading is
            // zero.
            return Tachostand2.ToString("N0") + " km";
        }
        set
        {
            // Only the literal "km" is removed; thousands separators parse, and a failed parse
            // clears the reading to zero.
            value = value.Trim().Replace("km", "");
            int gelesen = Tachostand2;
            // Same parsing as Tachostand1Interpretiert. An empty string fails the parse and clears
            // the end reading.
            if (!Int32.TryParse(value, System.Globalization.NumberStyles.Integer | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out gelesen))
            {
                gelesen = 0;
            }
            Tachostand2 = gelesen;
            RaisePropertyChanged("KMInterpteriert");
        }
    }


    public string KMText
    {
        get
        {
            // Unlike KMInterpteriert, this shows zero as "0 km" and uses no thousands separators.
            return Strecke.ToString() + " km";
        }
    }

    public string KMInterpteriert
    {
        get
        {
            // Equal readings give a distance of zero, so this check returns empty text before the
            // odometer branches are reached.
            if (Strecke == 0)
            {
                return string.Empty;
            }

            if(istStreckePerTachostand())
            {
                if(Tachostand2 > Tachostand1)
                {
                    return Strecke.ToString("N0") + " km";
                }
                else if(Tachostand1 > Tachostand2 && Tachostand2 > 0)
                {
                    // A start reading above the end reading produces this text instead of the
                    // negative distance.
                    return "ungültiger Tachostand";
                }
                else if(Tachostand1 > 0 && Tachostand2 == 0)
                {
                    return "kein Endstand";
                }
                else
                {
                    return "";
                }
            }

            return Strecke.ToString("N0") + " km";
        }
        set
        {
            value = value.Trim().Replace("km","");

            // Both readings are cleared first, because Strecke returns their difference while both
            // are positive, and the entered value would otherwise never show.
            if (Funktionen.IsNumeric(value))
            {
                Tachostand1 = 0;
                Tachostand2 = 0;
                // Parsed as Funktionen.IsNumeric does, so thousands separators pass and decimals
                // are rounded.
                Strecke = Convert.ToInt32(decimal.Parse(value));
            }
            else
            {
                // Text that is not numeric sets the single value to zero but leaves the odometer
                // readings as they are.
                Strecke = 0;
            }
            RaisePropertyChanged("KMInterpteriert");
        }
    } 

}

/// <summary>
/// Klasse zur Abwicklung von 0:m-Charakteristik
/// </summary>
[System.Serializable()]
[System.Runtime.Serialization.DataContract]
public class DORRENIX_TIM_Stundenzettel_Material_Verbrauch_Sammlung
{
    [System.Runtime.Serialization.DataMember]
    public System.Collections.ObjectModel.ObservableCollection<JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel_Material_Verbrauch> MaterialVerbrauche { get; set; } = new();

    [Obsolete("Umstellen auf Property ohne Umlautbezeichnung (Stand 29.07.2025)")]
    [System.Runtime.Serialization.DataMember]
    public System.Collections.ObjectModel.ObservableCollection<JallaTia.Data.Datenhaltung.DORRENIX_TIM_Stundenzettel.DORRENIX_TIM_Stundenzettel_Material_Verbrauch> MaterialVerbräuche { get; set; } = new();

    /// <summary>
    /// Joins key and quantity of each entry, for example "A: 2, B: 5". An empty list gives "-".
    /// </summary>
    public string fürÜbersicht()
    {
        if(MaterialVerbrauche.Any())
        {
            return String.Join(", ", MaterialVerbrauche.Select(x => x.MaterialSchlussel + ": " + Convert.ToString(x.Anzahl)).ToArray());
        }
        return "-";
    }

    public int GetAnzahlMaterialien()
    {
        // Returns the total of all quantities, or zero for an empty list. It does not count
        // distinct materials.
        return MaterialVerbrauche.Sum(x => x.Anzahl);
    }
}

/// <summary>
/// Klasse zur Anwendung --für die Integration in die 0:m-Liste
/// </summary>
[System.Runtime.Serialization.DataContract]
public class DORRENIX_TIM_Stundenzettel_Material_Verbrauch
{
    [System.Runtime.Serialization.DataMember]
    public string MaterialSchlussel { get; set; }

    [Obsolete("Auf MaterialSchlussel ohne Umlaut umstellen")]
    [System.Runtime.Serialization.DataMember]
    public string MaterialSchlüssel { get; set; }

    /// <summary>
    /// Only the key is stored and serialized. Each read calls LoadByPrimärschlüssel, and nothing is
    /// cached in this class.
    /// </summary>
    public JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter.DORRENIX_Programmparameter_TIM_Einstellungen_Material Material
    {
        get
        {
            if(MaterialSchlussel != null)
            {
                return JallaTia.Data.Datenhaltung.DORRENIX_Programmparameter.DORRENIX_Programmparameter_TIM_Einstellungen_Material.LoadByPrimärschlüssel(MaterialSchlussel);
            }
            return null;
        }
        set
        {
            if (value != null)
            {
                // Assigning a material keeps just its Primärschlüssel, and assigning null clears
                // the key, so the getter then returns null.
                MaterialSchlussel = value.Primärschlüssel;
            }
            else
            {
                MaterialSchlussel = null;
            }
        }
    }

    [System.Runtime.Serialization.DataMember]
    public int Anzahl { get; set; }


}
