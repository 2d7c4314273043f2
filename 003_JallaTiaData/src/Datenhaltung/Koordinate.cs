/*
 * Holds a point as X and Y in one of the coordinate systems Gauß-Krüger, ETRS or geographic. It
 * offers display strings, plausibility checks, conversion between systems and a planar distance.
 * Each conversion step builds a fresh NTv2Trafo and passes Y before X; a point with a zero or
 * negative axis converts to an empty point. Validity is judged by regular expressions over the
 * text of the raw values, and a zero axis counts as not entered rather than wrong. The X and Y
 * getters turn non-positive values into 0, so display and conversion code treats such points as
 * missing.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace JallaTia.Data.Datenhaltung
{
    /// <summary>
    /// X, Y and Koordinatensystem are the data members; every other property is computed from them.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Koordinate
    {
        public string XY_Anzeige
        {
            get
            {
                // Y comes first, followed by five spaces and X. Invalid or empty points show
                // nothing.
                if (this.istOKUndKoordinateVorhanden())
                {
                    return Y_Anzeige + "     " + X_Anzeige;

                }
                else
                {
                    return String.Empty;
                }

            }
        }

        public string X_Anzeige
        {
            get
            {
                // Convert.ToInt32 rounds to whole metres before formatting, so the fraction
                // placeholders stay empty and the decimal point is dropped. For example, 5432100.7
                // becomes 5432101 and shows as 54 32 101 m.
                return Convert.ToInt32(this.X).ToString("0# ## ###.### m");
            }
        }

        public string Y_Anzeige
        {
            get
            {
                // Works like X_Anzeige with one more leading digit, so 32500000 shows as 325 00
                // 000 m.
                return Convert.ToInt32(this.Y).ToString("0## ## ###.### m");
            }
        }

        public override string ToString()
        {
            // Gives only X;Y without the system, which the string constructor cannot parse.
            // AlsText gives the full form.
            return X.ToString() + ";" + Y.ToString();
        }

        public string GeoGrafischeSchreibweise
        {
            get
            {
                if (istOKUndKoordinateVorhanden())
                {
                    // Converting to Geogr returns this same instance when the point is already
                    // geographic.
                    Datenhaltung.Koordinate ko = this.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
                    return ko.BuildGradMinuteSekundeX() + ",   " + ko.BuildGradMinuteSekundeY();
                }
                else
                {
                    return "keine Koordinaten";

                }
            }
        }

        private static NTv2Trafo _Trafo;
        public static NTv2Trafo KoordinatenTrafo
        {
            get
            {
                // Each read builds a new transformer set to the German grid table and overwrites
                // _Trafo, so every conversion step gets its own instance.
                _Trafo = new NTv2Trafo("");
                _Trafo.GitterTabelle = NTv2Trafo.UnterstuetzteGitterTabellen.Deutschland;
                return _Trafo;
            }

        }





        /// <summary>
        /// The patterns are matched against double.ToString text, whose decimal separator follows
        /// the current culture, while the optional fraction here is written with a comma. ETRS X
        /// needs seven digits starting with 4 to 6. Gauß-Krüger X needs seven digits starting with
        /// 5, and Gauß-Krüger Y seven digits starting with 2 to 4.
        /// </summary>
        private const string RegExPattern_ETRS_X = @"^[4-6]{1}\d{6}(,\d+)?$";
        private const string RegExPattern_ETRS_Y = @"^[31-33]{2}\d{6}(,\d+)?$";

        private const string RegExPattern_GK_X = @"^[5]{1}\d{6}(,\d+)?$";
        private const string RegExPattern_GK_Y = @"^[2-4]{1}\d{6}(,\d+)?$";

        /// <summary>
        /// Shared by all instances and created on first use in alsZufallsVersatz.
        /// </summary>
        private static Random rnd;

        /// <summary>
        /// Raw stored values. The X and Y getters turn non-positive values into 0, but the validity
        /// checks and kilometre-square helpers read these fields directly.
        /// </summary>
        private double _x;
        private double _y;

        public static Koordinate.KoordSystem getKoordinatenSystem(double X, double Y)
        {
            // ETRS is tested first, so a pair matching both pattern sets is reported as ETRS.
            // Unlike getKoordinatenSystem_byKoordinaten, this changes no instance.
            if (Regex.IsMatch(X.ToString(), RegExPattern_ETRS_X)
                    &&
                    Regex.IsMatch(Y.ToString(), RegExPattern_ETRS_Y))
            {
                return Koordinate.KoordSystem.ETRS;
            }
            else if (Regex.IsMatch(X.ToString(), RegExPattern_GK_X)
                   &&
                   Regex.IsMatch(Y.ToString(), RegExPattern_GK_Y))
            {
                return Koordinate.KoordSystem.GaußKrüger;
            }
            else
            {
                return KoordSystem.None;
            }
        }

        public Koordinate alsZufallsVersatz()
        {
            if (rnd == null)
            {
                rnd = new Random(Guid.NewGuid().GetHashCode());
            }

            // MemberwiseClone copies the system and the raw values, so the original point is left
            // unchanged.
            Koordinate ret = this.MemberwiseClone() as Koordinate;
            // Random.Next(1, 5) excludes 5, so each axis moves by 1 to 4 units. The sum starts
            // from the getter values, so a negative axis starts from 0.
            int xVersatz = rnd.Next(1, 5);
            int yVersatz = rnd.Next(1, 5);

            ret.X = ret.X + xVersatz;
            ret.Y = ret.Y + yVersatz;

            return ret;
        }


        #region "Konstruktor"





        public Koordinate()
        { }


        /// <summary>
        /// Expects the X;Y;System text from AlsText. Fewer than three parts throw
        /// IndexOutOfRangeException, and an unknown system name throws ArgumentException. Numbers
        /// are parsed with the current culture.
        /// </summary>
        public Koordinate(string Text)
        {
            string[] teile = Text.Split(';');
            this.Koordinatensystem = (KoordSystem)Enum.Parse(typeof(KoordSystem), teile[2]);
            this.X = Convert.ToDouble(teile[0]);
            this.Y = Convert.ToDouble(teile[1]);
        }

        public string AlsText()
        {
            // Writes X, Y and the system name separated by semicolons, e.g.
            // 5432100;3500000;GaußKrüger, which the string constructor reads back.
            return X.ToString() + ";" + Y.ToString() + ";" + this.Koordinatensystem.ToString();
        }



        public Koordinate(Koordinate.KoordSystem KoordSystem)
        {
            this.Koordinatensystem = KoordSystem;
        }

        public Koordinate(Koordinate.KoordSystem KoordSystem, double X, double Y)
        {
            this.Koordinatensystem = KoordSystem;
            this.Y = Y;
            this.X = X;
        }
        #endregion

        [DataMember]
        public double X { get
            {
                // Zero and negative stored values read as 0, so callers can test X > 0 to see
                // whether a value is present.
                if (_x > 0)
                {
                    return _x;
                }
                else
                {
                    return  0;
                }

            }
           set
            {
                _x = value;
            }
                        
        }

        [DataMember]
        public double Y { get
            {
                if (_y > 0)
                {
                    return _y;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                _y = value;
            }
        }


        /// <summary>
        /// Geographic degrees get six decimal places; every other system gets two.
        /// </summary>
        private int getDigitRound()
        {
            switch (this.Koordinatensystem)
            {
                case Koordinate.KoordSystem.ETRS:
                    return 2;
                case Koordinate.KoordSystem.GaußKrüger:
                    return 2;
                case Koordinate.KoordSystem.Geogr:
                    return 6;
                default:
                    return 2;
            }
         }
        #region "Properties"
        [DataMember]
        public Koordinate.KoordSystem Koordinatensystem { get; set; }

        /// <summary>
        /// None returns the same value as ETRS.
        /// </summary>
        public short Bezugssystem
        {
            get
            {
                switch (this.Koordinatensystem)
                {
                    case KoordSystem.GaußKrüger:
                        return 1;
                    case KoordSystem.Geogr:
                        return 10;
                    case KoordSystem.ETRS:
                        return 4;
                    default:
                        return 4;
                }
            }
        }
        #endregion



        #region "Methoden für die Berechnung von Koordinatensystemen "
        public Koordinate ConvertKoordinate(Koordinate.KoordSystem Ziel)
        {

            // When the target is the point's own system, the method returns this instance, not a
            // copy, so changes to the result also change the source.
            if (Ziel != this.Koordinatensystem)
            {
                // Starts at 0,0 in the target system. It stays that way when an axis is not
                // positive or when no branch handles the pair of systems, for example any
                // conversion from None.
                Datenhaltung.Koordinate ret = new Datenhaltung.Koordinate(Ziel);

                if (this.Y > 0 & this.X > 0)
                {
                    switch (this.Koordinatensystem)
                    {
                        case KoordSystem.ETRS:
                            switch (Ziel)
                            {
                                case KoordSystem.GaußKrüger:
                                    // The ref outputs start from ret's zeros. The transformer
                                    // takes Y before X for both input and output.
                                    double GkY = ret.Y;
                                    double GkX = ret.X;
                                    KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.ETRS, NTv2Trafo.Koordinatensystem.GaußKrüger, ref GkY, ref GkX);
                                    ret.X = GkX;
                                    ret.Y = GkY;
                                    break;
                                case KoordSystem.Geogr:
                                    double GeogrY = ret.Y;
                                    double GeogrX = ret.X;
                                    KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.ETRS, NTv2Trafo.Koordinatensystem.Geogr, ref GeogrY, ref GeogrX);
                                    ret.X = GeogrX;
                                    ret.Y = GeogrY;
                                    break;
                            }
                            break;

                        case KoordSystem.GaußKrüger:
                            switch (Ziel)
                            {
                                case KoordSystem.ETRS:
                                    double ETRSY = ret.Y;
                                    double ETRSX = ret.X;
                                    KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.GaußKrüger, NTv2Trafo.Koordinatensystem.ETRS, ref ETRSY, ref ETRSX);
                                    ret.X = ETRSX;
                                    ret.Y = ETRSY;
                                    break;
                                case KoordSystem.Geogr:
                                    double ETRSYGeo = ret.Y;
                                    double ETRSXGeo = ret.X;

                                    // No direct Gauß-Krüger to geographic transformation is made:
                                    // the point goes to ETRS first, and that ETRS result is then
                                    // transformed to geographic.
                                    KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.GaußKrüger, NTv2Trafo.Koordinatensystem.ETRS, ref ETRSYGeo, ref ETRSXGeo);
                                    ret.Y = ETRSYGeo;
                                    ret.X = ETRSXGeo;

                                    double GeogrY = ret.Y;
                                    double GeogrX = ret.X;

                                    KoordinatenTrafo.KoorTrafoPririlorNet(ret.Y, ret.X, NTv2Trafo.Koordinatensystem.ETRS, NTv2Trafo.Koordinatensystem.Geogr, ref GeogrY, ref GeogrX);
                                    ret.Y = GeogrY;
                                    ret.X = GeogrX;

                                    break;
                            }
                            break;
                        case KoordSystem.Geogr:

                            // From geographic input, only Gauß-Krüger and ETRS are handled as
                            // targets.
                            if (Ziel != KoordSystem.GaußKrüger)
                            {
                                if (Ziel == KoordSystem.ETRS)
                                {
                                    double ETRSY = ret.Y;
                                    double ETRSX = ret.X;
                                    KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.Geogr, NTv2Trafo.Koordinatensystem.ETRS, ref ETRSY, ref ETRSX);
                                    ret.X = ETRSY;
                                    ret.Y = ETRSX;
                                }
                            }
                            else
                            {
                                double GkY = ret.Y;
                                double GkX = ret.X;
                                KoordinatenTrafo.KoorTrafoPririlorNet(this.Y, this.X, NTv2Trafo.Koordinatensystem.Geogr, NTv2Trafo.Koordinatensystem.GaußKrüger, ref GkY, ref GkX);
                                ret.Y = GkY;
                                ret.X = GkX;

                            }
                            break;
                    }
                   

                }

                return ret;
            }
            else
            {
                return this;
            }



        }

        public Koordinate.KoordSystem getKoordinatenSystem_byKoordinaten()
        {
            // Reads the raw fields and, unlike the static overload, stores the detected system in
            // Koordinatensystem, setting None when nothing matches.
            string vX = Convert.ToString(this._x);
            string vY = Convert.ToString(this._y);

            if (Regex.IsMatch(vX, RegExPattern_ETRS_X)
                    && 
                    Regex.IsMatch(vY, RegExPattern_ETRS_Y))
            {
                this.Koordinatensystem = KoordSystem.ETRS;

                    return KoordSystem.ETRS;

            }

            else if (Regex.IsMatch(vX, RegExPattern_GK_X)
                &&
                Regex.IsMatch(vY, RegExPattern_GK_Y))
            {
                this.Koordinatensystem = KoordSystem.GaußKrüger;
                    return KoordSystem.GaußKrüger;
            }
                else
            {
                this.Koordinatensystem = KoordSystem.None;
                return KoordSystem.None;
            }

        }

        public bool istOKUndKoordinateVorhanden()
        {
            // Needs valid patterns and positive axes, so an all-zero point that istOK accepts
            // still fails here.
            return (istOK() == OK.Beide_OK & this.Y > 0 & this.X > 0);
        }

        public Koordinate.OK istOK()
        {
            // Starts as valid. A zero raw axis counts as not entered and never marks that axis
            // wrong. Geographic and None skip all checks.
            Koordinate.OK ret = OK.Beide_OK;

            switch (this.Koordinatensystem)
            {
                case KoordSystem.ETRS:
                    string vX = Convert.ToString(this._x);
                    string vY = Convert.ToString(this._y);

                    // For example, ETRS X 3500000 fails the pattern and gives X_Nicht_OK; if Y
                    // also fails, the result becomes Beide_Nicht_OK.
                    if ((this._x != 0) && (!Regex.IsMatch(vX, RegExPattern_ETRS_X)))
                    {
                        ret = OK.X_Nicht_OK;
                    }
                    if ((this._y != 0) && (!Regex.IsMatch(vY, RegExPattern_ETRS_Y)))
                    {
                        if (ret == OK.X_Nicht_OK)
                        {
                            ret = OK.Beide_Nicht_OK;
                        }
                        else
                        {
                            ret = OK.Y_Nicht_OK;
                        }
                    }

                    
                    return ret;
                case KoordSystem.GaußKrüger:
                    string vX1 = Convert.ToString(this._x);
                    string vY1 = Convert.ToString(this._y);

                    if ((this._x != 0)&&(!Regex.IsMatch(vX1, RegExPattern_GK_X)))
                    {
                        ret = OK.X_Nicht_OK;
                    }
                    if ((this._y != 0) && (!Regex.IsMatch(vY1, RegExPattern_GK_Y)))
                    {
                        if (ret == OK.X_Nicht_OK)
                        {
                            ret = OK.Beide_Nicht_OK;
                        }
                        else
                        {
                            ret = OK.Y_Nicht_OK;
                        }
                    }


                    return ret;



                case KoordSystem.Geogr:
                    ret = OK.Beide_OK; // Geographisch ist nicht überprüfbar
                    break;
            }

            return ret;
        }

        public double GetEntfernungInMeter(Datenhaltung.Koordinate Koordinate)
        {
            // Both points are converted to ETRS metres, so the plain Pythagoras distance comes out
            // in metres. If either side is invalid or empty, the method returns double.MinValue
            // instead, which callers can test for.
            Datenhaltung.Koordinate thisETRS = this.ConvertKoordinate(Datenhaltung.Koordinate.KoordSystem.ETRS);
            Datenhaltung.Koordinate ziel = Koordinate.ConvertKoordinate(Datenhaltung.Koordinate.KoordSystem.ETRS);

            if ((thisETRS.istOKUndKoordinateVorhanden()) && (ziel.istOKUndKoordinateVorhanden()))
            {
                // For example, 500000/5800000 to 500003/5800004 gives sqrt(9 + 16) = 5.
                return Math.Sqrt(Math.Pow((ziel.X - thisETRS.X), 2) + Math.Pow((ziel.Y - thisETRS.Y), 2));
            }


            return double.MinValue;
        }

        public string BuildGradMinuteSekundeX()
        {
            // Truncation splits decimal degrees: 9.7525 gives 9° 45' 9". Zero seconds print as
            // nothing, because #.## has no required digit.
            int Grad = Convert.ToInt32(Math.Truncate(X));
            int Minute = Convert.ToInt32(Math.Truncate((X - (Grad)) * 60));
            double Sekunden = ((((X - (Grad)) * 60) - Minute) * 60);
            return Grad.ToString() + "° " + Minute.ToString() + "' " + Sekunden.ToString("#.##") + "\"";
        }

        public string BuildGradMinuteSekundeY()
        {
            // Same degree, minute and second split as BuildGradMinuteSekundeX, applied to Y.
            int Grad = Convert.ToInt32(Math.Truncate(Y));
            int Minute = Convert.ToInt32(Math.Truncate((Y - (Grad)) * 60));
            double Sekunden = ((((Y - (Grad)) * 60) - Minute) * 60);
            return Grad.ToString() + "° " + Minute.ToString() + "' " + Sekunden.ToString("#.##") + "\"";

        }

        public string GetKilometerQuadrat_X()
        {
            string ret = string.Empty;



            // Takes the first four characters of the raw X text, so 5432100 gives 5432. Texts of
            // four or fewer characters, non-positive values and other systems give an empty
            // string.
            if (this.Koordinatensystem == Koordinate.KoordSystem.GaußKrüger || this.Koordinatensystem == KoordSystem.ETRS)
            {
                if (this._x > 0)
                {
                    string text = this._x.ToString().Trim();
                    if (text.Length > 4)
                    {
                        ret = text.Substring(0, 4);
                    }
                }

            }
            else if (this.Koordinatensystem == Koordinate.KoordSystem.Geogr)
            {
                ret = String.Empty;
            }

            return ret;
        }

        public string GetKilometerQuadrat_Y()
        {
            string ret = String.Empty;



            // Gauß-Krüger takes the first four characters of Y, as for X. ETRS takes five, so
            // 32500000 gives 32500.
            if (this.Koordinatensystem == Koordinate.KoordSystem.GaußKrüger)
            {
                if (this._y > 0)
                {
                    string text = this._y.ToString().Trim();
                    if (text.Length > 4)
                    {
                        ret = text.Substring(0, 4);
                    }
                }
            }
            else if (this.Koordinatensystem == Koordinate.KoordSystem.ETRS)
            {
                string text = this._y.ToString().Trim();
                if (text.Length > 5)
                {
                    ret = text.Substring(0, 5);
                }

            }
            else if (this.Koordinatensystem == Koordinate.KoordSystem.Geogr)
            {
                ret = String.Empty;
            }

            return ret;
        }


        /// <summary>
        /// The values are explicit and not in declaration order. The string constructor reads
        /// members by name through Enum.Parse.
        /// </summary>
        public enum KoordSystem
        {
            None = 0,
            GaußKrüger = 2,
            Geogr = 6,
            ETRS = 3
        }

        #endregion
        #region "Enumeration"

        /// <summary>
        /// Beide_Nicht_OK equals X_Nicht_OK plus Y_Nicht_OK as a number, but istOK assigns it
        /// directly rather than combining the two flags.
        /// </summary>
        public enum OK
        {
            Beide_OK = 0,
            X_Nicht_OK = 1,
            Y_Nicht_OK = 2,
            Beide_Nicht_OK = 3
        }

        #endregion
    }
}
