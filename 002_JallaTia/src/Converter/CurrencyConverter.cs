/*
 * Converts decimal values to current-culture currency text and back for bindings.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace JallaTia.Converter
{
    public class CurrencyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parse throws on null or non-numeric input, and "C" uses the current culture rather
            // than the culture argument.
            decimal money = decimal.Parse(value.ToString());

            return money.ToString("C");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trim strips currency symbol characters only at both ends; empty or unparsable text
            // becomes 0.
            string money = value.ToString().
                Trim(NumberFormatInfo.CurrentInfo.CurrencySymbol.ToCharArray()).
                Trim();

            if (money.Length <= 0)
                return 0.0M;

            if (!decimal.TryParse(money, out decimal result))
                return 0.0M;

            return result;
        }
    }
}
