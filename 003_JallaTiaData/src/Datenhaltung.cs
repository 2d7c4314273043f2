/*
 * Provides text helpers for digit strings and clock times, a job type constant, a reader that
 * fills an NTv2 grid table from an embedded resource, event arguments naming such a table, and a
 * point type with a name and cloning. GitterTabellenReader.Read walks the resource line by line.
 * It takes six header values from fixed line numbers and collects each later line as a four-value
 * record until an END line. The string helpers share IsNumeric.
 */
namespace JallaTia.Data
{
    public class Funktionen
    {
        /// <summary>
        /// Returns the leading run of digits after all spaces are removed, and an empty string for
        /// null. For example, "12 3a4" becomes "123a4" and yields "123", while "a1" yields an empty
        /// string.
        /// </summary>
        public static string VB_Val(string a)
        {
            if (a != null)
            {
                a = a.Replace(" ", "");
                string temp = string.Empty;
                for (int i = 0; i <= a.Length - 1; i++)
                {
                    if (a[i] >= '0' & a[i] <= '9')
                    {
                        temp += a[i];
                    }
                    else
                    {
                        // Ergebnis beenden                    
                        return temp;
                    }
                }

                return temp;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Normalises a time to HH:MM. A five-character value shaped digit, digit, colon, digit,
        /// digit is returned as is. With a colon, the first two parts are padded: "9:5" gives
        /// "09:05", "1:2:3" gives "01:02", and a non-numeric part gives "". Without a colon, four
        /// digits get a colon inserted ("0930" gives "09:30"), and any other numeric value gets
        /// ":00" appended ("9" gives "09:00", "123" gives "123:00"). Anything else, the empty
        /// string included, gives "".
        /// </summary>
        public static string UhrZeitFormatieren(string value)
        {
            if(value.Length == 5)
            {
                if (IsNumeric(value[0].ToString()))
                {
                    if (IsNumeric(value[1].ToString()) && value[2] == ':')
                    {
                        if (IsNumeric(value[3].ToString()))
                        {
                            if (IsNumeric(value[4].ToString()))
                            {
                                return value;
                            }
                        }
                    }
                }
            }
            if (value.Contains(":"))
            {
                string[] teile = value.Split(':');
                if (Funktionen.IsNumeric(teile[0]) && Funktionen.IsNumeric(teile[1]))
                {
                    value = teile[0].PadLeft(2, '0') + ":" + teile[1].PadLeft(2, '0');
                }
                else
                {
                    value = "";
                }
                return value;
            }
            else
            {
                if (Funktionen.IsNumeric(value))
                {
                    if (value.Length == 4)
                    {
                        value = value.Insert(2, ":");
                    }
                    else
                    {
                        value = value.PadLeft(2, '0') + ":00";
                    }

                    return value;
                }
                else
                {
                    value = "";
                    return value;
                }

            }                
        }
        /// <summary>
        /// Only checks that decimal.TryParse succeeds with current-culture settings, so signs,
        /// separators or surrounding spaces can also count as numeric.
        /// </summary>
        public static bool IsNumeric(string Wert)
        {
            return decimal.TryParse(Wert, out _);
        }
    }

    public class Konstanten
    {
        public const int AuftragsartAlpha = 175;
    }

    #region NTv2-Trafo
    /// <summary>
    /// Holds one grid table: the latitude and longitude bounds and increments from the header, and
    /// the data records in file order.
    /// </summary>
    class GitterTabelle
    {
        private double _N_LAT;
        public double N_LAT{
            get{ return _N_LAT;} set{ _N_LAT = value;}
        }

        private double _S_LAT;
        public double S_LAT{
            get{ return _S_LAT;} set{ _S_LAT = value;}
        }
        private double _W_LONG;
        public double W_LONG{
            get{ return _W_LONG;} set{ _W_LONG = value;}
        }

        private double _E_LONG;
        public double E_LONG{
            get{ return _E_LONG;} set{ _E_LONG = value;}
        }
        private double _LAT_INC;
        public double LAT_INC{
            get{ return _LAT_INC;} set{ _LAT_INC = value;}
        }

        private double _LONG_INC;
        public double LONG_INC{
            get{ return _LONG_INC;} set{ _LONG_INC = value;}
        }

        private System.Collections.Generic.List<Satz> _Saetze= new System.Collections.Generic.List<Satz>();
        public System.Collections.Generic.List<Satz> Saetze{
            get{ return _Saetze;} set{ _Saetze = value;}
        }

    }


    /// <summary>
    /// Carries which supported grid table an event refers to; read-only after construction.
    /// </summary>
    public class GitterTabellenLoadEventArgs : System.EventArgs
    {
        private NTv2Trafo.UnterstuetzteGitterTabellen _Gittertabelle;

        public GitterTabellenLoadEventArgs(NTv2Trafo.UnterstuetzteGitterTabellen GitterTabelle)
        {
            _Gittertabelle = GitterTabelle;
        }

        public NTv2Trafo.UnterstuetzteGitterTabellen GitterTabelle{
            get{ return _Gittertabelle;}
        }
    }


    class GitterTabellenReader
    {
        /// <summary>
        /// Returns the filled table, or null when anything during reading throws.
        /// </summary>
        public static GitterTabelle Read(NTv2Trafo.UnterstuetzteGitterTabellen GitterTabelle, string ParamterPfad)
        {
            GitterTabelle Gitterdaten = new GitterTabelle();
            System.IO.StreamReader sr = null;
            Satz satz = default;
            try
            {
                // Every value of GitterTabelle, the default branch included, reads the embedded
                // BETA2007 resource.
                switch (GitterTabelle)
                {
                    case NTv2Trafo.UnterstuetzteGitterTabellen.BETA2007:
                        sr = new System.IO.StreamReader(new System.IO.MemoryStream(My.Resources.Resources.BETA2007));
                        break;
                    default:
                        sr = new System.IO.StreamReader(new System.IO.MemoryStream(My.Resources.Resources.BETA2007));
                        break;
                }

                int i = 0;
                while (!sr.EndOfStream)
                {
                    string S = sr.ReadLine();
                    i += 1;

                    if (i >= 16 && i != 22)
                    {
                        switch (i)
                        {
                            case 16:
                                {
                                    Gitterdaten.S_LAT = ReadDefinitionsZahl(S);
                                    break;
                                }

                            case 17:
                                {
                                    Gitterdaten.N_LAT = ReadDefinitionsZahl(S);
                                    break;
                                }

                            case 18:
                                {
                                    Gitterdaten.E_LONG = ReadDefinitionsZahl(S);
                                    break;
                                }

                            case 19:
                                {
                                    Gitterdaten.W_LONG = ReadDefinitionsZahl(S);
                                    break;
                                }

                            case 20:
                                {
                                    Gitterdaten.LAT_INC = ReadDefinitionsZahl(S);
                                    break;
                                }

                            case 21:
                                {
                                    Gitterdaten.LONG_INC = ReadDefinitionsZahl(S);
                                    break;
                                }
                        }
                        // A line reading END in any letter case ends the read; this break leaves
                        // the while loop, since the switch is already closed.
                        if (i >= 22)
                        {
                            if (S.Trim().ToLower() == "end")
                                break;

                            // Fields are split at each pair of spaces, and a value that does not
                            // parse becomes 0. A line with fewer than four parts throws, and Read
                            // then returns null.
                            string[] S2 = S.Trim().Split(new[] { "  " }, System.StringSplitOptions.None);

                            double.TryParse(S2[0], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out satz.Wert1);
                            double.TryParse(S2[1], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out satz.Wert2);
                            double.TryParse(S2[2], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out satz.Wert3);
                            double.TryParse(S2[3], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out satz.Wert4);
                            Gitterdaten.Saetze.Add(satz);
                        }
                    }
                }

                sr.Close();


                return Gitterdaten;
            }
            catch
            {
                // The reader is closed and null is returned, so values already read are dropped.
                if (sr is not null)
                {
                    sr.Close();
                }
            }

            return null;
        }

        /// <summary>
        /// Parses the text after the first space as an invariant-culture number and returns 0 when
        /// it does not parse; for example, "KEY 12.5" gives 12.5.
        /// </summary>
        private static double ReadDefinitionsZahl(string Zeile)
        {
            double _ReadDefinitionsZahl = 0d;
            double.TryParse(Zeile.Substring(Zeile.IndexOf(' '), Zeile.Length - Zeile.IndexOf(' ')).Trim(), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out _ReadDefinitionsZahl);
            return _ReadDefinitionsZahl;
        }
    }
    #endregion

    /// <summary>
    /// Geo8 Koordinate.
    /// </summary>
    public class GEO8_Koordinate
    {
        private double _Y;

        /// <summary>
        /// Y-Wert
        /// </summary>
        public double Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        private double _X;

        /// <summary>
        /// X-Wert
        /// </summary>
        public double X
        {
            get { return _X; }
            set { _X = value; }
        }

        private double _Z;

        /// <summary>
        /// Z-Wert
        /// </summary>
        public double Z
        {
            get { return _Z; }
            set { _Z = value; }
        }

        private string _Name = string.Empty;

        /// <summary>
        /// KOORDINATENNAME
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Koordinate clonen.
        /// </summary>
        /// <returns></returns>
        public GEO8_Koordinate Clone()
        {
            // Returns a new point with the same X, Y, Z and name; the name string itself is
            // shared.
            return new GEO8_Koordinate
            {
                X = this._X,
                Y = this._Y,
                Z = this._Z,
                Name = this._Name
            };
        }
    }
}
