/*
 * Passes integer values through text and parses text back to an integer.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace JallaTia.Converter
{
    public class StringZahlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // int.Parse throws on null or non-integer input.
            int zahl = int.Parse(value.ToString());

            return zahl.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string zahl = value.ToString().Trim();

            // Empty or unparsable text returns the decimal 0.0M, while success returns an int.
            if (zahl.Length <= 0)
                return 0.0M;

            if (!int.TryParse(zahl, out int result))
                return 0.0M;

            return result;
        }
    }
}
