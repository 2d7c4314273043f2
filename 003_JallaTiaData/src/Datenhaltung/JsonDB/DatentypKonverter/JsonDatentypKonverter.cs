/*
 * Newtonsoft.Json converters that read System.Drawing.Color and int values even when the JSON
 * types them loosely. The color converter writes a color as its packed ARGB integer. It reads back
 * that integer, an r,g,b triple or a color name, and returns Transparent on null, blank or
 * unparsable input. The integer converter rounds floats and parses strings so they can still land
 * in int members.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Runtime.Serialization.Formatters.Binary;

namespace JallaTia.Data.Datenhaltung.JsonDB.DatentypKonverter
{
    public class JsonColorConverter : JsonConverter
    {


        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Color);
        }



        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives Transparent rather than the default, empty Color.
            if (reader == null || reader.Value == null)
            {
                return Color.Transparent;
            }

            string asString = serializer.Deserialize<JValue>(reader).Value.ToString();

            if (asString == null)
            {
                return Color.Transparent;
            }

            try
            {


                if (!String.IsNullOrWhiteSpace(asString))
                {
                    int SchreibweiseSIlber;
                    // Surrounding single quotes are trimmed first, so 16711680 and '16711680' both
                    // take the packed-ARGB path. This is also the form WriteJson produces:
                    // Color.Red is written as -65536 and read back here.
                    if (int.TryParse(asString.Trim('\''), out SchreibweiseSIlber))
                    {

                        return Color.FromArgb(SchreibweiseSIlber);
                    }

                    else if (asString.Contains(","))
                    {
                        string[] teile = asString.Split(',');
                        // Only the first three parts are used, as red, green and blue with full
                        // alpha, so "255, 128, 0" gives opaque orange. Fewer than three parts or
                        // values outside 0 to 255 throw and end in Transparent.
                        return Color.FromArgb(Convert.ToInt32(teile[0].Trim()), Convert.ToInt32(teile[1].Trim()), Convert.ToInt32(teile[2].Trim()));
                    }
                    else
                    {

                        return Color.FromName(asString);

                    }
                }
                else return Color.Transparent;
                             
            }
            catch 
            {
                return Color.Transparent;

            }



        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
           
            writer.WriteValue(((System.Drawing.Color)value).ToArgb());


        }
    }


    public class JsonIntegerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(int);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Integers outside the int range make Convert.ToInt32 throw an OverflowException. Any
            // other token type, such as null, comes back as its raw value.
            JValue wert = serializer.Deserialize<JValue>(reader);


            // Floats are rounded with Math.Round's default midpoint rule, so 2.5 becomes 2 and 3.5
            // becomes 4.
            if (wert.Type == JTokenType.Float)
            {
                return Convert.ToInt32(Math.Round(Convert.ToDouble(wert.Value)));



            }
            else if (wert.Type == JTokenType.String)
            {
                // A non-numeric string throws a FormatException, which is not caught here.
                return Convert.ToInt32(wert.Value);

            }
            else if (wert.Type == JTokenType.Integer)
            {
                return Convert.ToInt32(wert.Value);

            }
            else return wert.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(Convert.ToInt32(value));
        }
    }
}
