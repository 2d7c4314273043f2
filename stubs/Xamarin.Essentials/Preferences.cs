// Stand-in for Xamarin.Essentials.Preferences (Android build: SharedPreferences). The values are kept in one
// file in the device storage, Gerätespeicher.Ordner("shared_prefs")/preferences.json, read and written on each call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Only bool, string and DateTime values without a shared name are here; Xamarin.Essentials
    /// also has int, long, float and double overloads, shared names, ContainsKey, Remove and Clear.
    /// </summary>
    public static class Preferences
    {
        static readonly object sperre = new object();

        static string Datei => Path.Combine(Gerätespeicher.Ordner("shared_prefs"), "preferences.json");

        public static bool Get(string key, bool defaultValue)
            => Lesen(key, out string wert) && bool.TryParse(wert, out bool b) ? b : defaultValue;

        public static string Get(string key, string defaultValue)
            => Lesen(key, out string wert) ? wert : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue)
            => Lesen(key, out string wert) && long.TryParse(wert, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)
                ? DateTime.FromBinary(l) : defaultValue;

        public static void Set(string key, bool value) => Schreiben(key, value.ToString());

        public static void Set(string key, string value) => Schreiben(key, value);

        public static void Set(string key, DateTime value) => Schreiben(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        static bool Lesen(string key, out string wert)
        {
            lock (sperre)
            {
                wert = null;
                return Laden().TryGetValue(key, out wert) && wert != null;
            }
        }

        static void Schreiben(string key, string wert)
        {
            lock (sperre)
            {
                Dictionary<string, string> werte = Laden();
                // As on Android, setting null removes the key.
                if (wert == null)
                    werte.Remove(key);
                else
                    werte[key] = wert;
                string ziel = Datei;
                File.WriteAllText(ziel + ".tmp", JsonSerializer.Serialize(werte));
                File.Move(ziel + ".tmp", ziel, true);
            }
        }

        static Dictionary<string, string> Laden()
        {
            string quelle = Datei;
            if (!File.Exists(quelle))
                return new Dictionary<string, string>();
            return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(quelle)) ?? new Dictionary<string, string>();
        }
    }
}
