/*
 * Formats distances as text with a " km" suffix and parses such text back into an int.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace JallaTia.Converter
{
    public class KmTextKonverter : IValueConverter
    {
		#region Konstanten

		private const string KmTextBeschreibung = " km";

		#endregion Konstanten

		#region Methoden

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // GetType throws on a null value; doubles use "N0", which rounds and groups, so 1234.6
            // becomes "1,235 km" in an English culture.
            if (value.GetType() == typeof(double) && targetType == typeof(string))
                return (ToString((double)value));

            if (value.GetType() == typeof(int) && targetType == typeof(string))
                return ToString((int)value);

            // Other value types get ToString plus suffix; any non-string target gets null.
            if (targetType == typeof(string))
                return (value.ToString() + KmTextBeschreibung);

            return null;
        }

        public static string ToString(int Km)
        {
            return (Km.ToString() + KmTextBeschreibung);
        }

        public static string ToString(double Km)
        {
            return (Km.ToString("N0") + KmTextBeschreibung);
        }

        public static int ToInt(string kmText)
        {
            if (string.IsNullOrWhiteSpace(kmText))
                return 0;

            // Trim removes any k, K, m or M at both ends, so "12 km" becomes "12 ", then "12",
            // then 12; grouped text such as "1,235" fails TryParse and yields 0.
            string s = kmText
                .Trim()
                .Trim('k', 'K', 'm', 'M')
                .Trim();

            if (s.Length <= 0)
                return 0;

            if (!int.TryParse(s, out int result))
                return 0;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only int targets are converted back; anything else gets null.
            if (targetType == typeof(int))
                return ToInt(value.ToString());
            else
                return null;
        }

        #endregion Methoden
    }
}
