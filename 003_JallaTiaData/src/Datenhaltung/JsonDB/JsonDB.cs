/*
 * Turns objects into UTF-8 JSON bytes and back. An object can implement hooks to prepare itself
 * before writing and to finish itself after reading. Writing always uses System.Text.Json. Reading
 * tries System.Text.Json first; if that throws, it reparses the same bytes with Newtonsoft.Json
 * and the tolerant int, Color and Version converters. Read-only fields, read-only properties and
 * public fields are left out of the System.Text.Json paths, so only settable properties are
 * written and read there.
 */
using JallaTia.Data.Datenhaltung.JsonDB.DatentypKonverter;
using IXRITRA.Funktionen;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Json;


namespace JallaTia.Data.Datenhaltung.JsonDB
{
    [Serializable]
    [DataContract]
    public class JsonDatenSpeicherung : gsBindableBase

    {



        public static byte[] AsByte<T>(T obj)
        {
            // The hook runs before serialising, so any state it sets ends up in the bytes.
            if (obj is Before_Json_SerializeObject)
            {
                ((Before_Json_SerializeObject)obj).Before_SerializeObject();
            }

            var options = new JsonSerializerOptions();

            options.IgnoreReadOnlyFields = true;
            options.IgnoreReadOnlyProperties = true;
            options.IncludeFields = false;
         

            string serialized = System.Text.Json.JsonSerializer.Serialize<T>(obj, options);
            return Encoding.UTF8.GetBytes(serialized);

        }
       

        /// <summary>
        /// Tries System.Text.Json first; on any failure it logs and falls back to Newtonsoft with
        /// tolerant converters. Either way the after-deserialisation hook runs on the result.
        /// </summary>
        public static T FromByte<T>(ref byte[] b)
        {


            try
            {

                var options = new JsonSerializerOptions();
                options.Converters.Add(new SystemTextJsonVersionConverter());
                options.IgnoreReadOnlyFields = true;
                options.IgnoreReadOnlyProperties = true;
                options.IncludeFields = false;

                using (MemoryStream ms = new MemoryStream(b))
                {
                    // The after-read hook is called only when the result implements it; a null
                    // result is passed through.
                    T gelesen = System.Text.Json.JsonSerializer.Deserialize<T>(ms, options);
                    (gelesen as After_Json_DeserializeObject)?.After_DeserializeObject();
                    return gelesen;
                }

               
            }
            catch (Exception ex)
            {

                SerilogExtension.Logger.Error(ex, "Fehler bei Deserialisierung mit System.Text.Json; Versuche mit Newtonsoft.Json");

                
            }

            var settings = new List<JsonConverter>();

            settings.Add(new JsonIntegerConverter());
            settings.Add(new JsonColorConverter());
            settings.Add(new JsonVersionConverter());

            // Only reached after a System.Text.Json failure. An exception thrown here goes up to
            // the caller.
            T ergebnis = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(b), settings.ToArray());

            settings = null;

            if (ergebnis is After_Json_DeserializeObject)
            {
                ((After_Json_DeserializeObject)ergebnis).After_DeserializeObject();
            }
            return ergebnis;

        }


    }





    /// <summary>
    /// Implementations load and return an instance of t for the given key.
    /// </summary>
    public abstract class DORRENIXTabelle<t>
    {
        public abstract t ausDatenLaden(string Schlüssel);

    }
}
