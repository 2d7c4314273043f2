/*
 * Negates a boolean in both binding directions, so true becomes false and false becomes true; a
 * null or non-boolean value makes the cast throw.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace JallaTia.Converter
{
    class BooleanUmdrehenKonverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }


}
