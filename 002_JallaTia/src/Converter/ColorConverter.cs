using System;
using System.Globalization;
using Xamarin.Forms;

namespace JallaTia.Converter
{
    /// <summary>
    /// Turns the data's System.Drawing.Color (order and order-type colours) into a Xamarin.Forms
    /// Color for the one-way BackgroundColor bindings; a Xamarin.Forms Color passes unchanged.
    /// </summary>
    class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is System.Drawing.Color farbe)
                return (Color)farbe;
            if (value is Color)
                return value;
            return Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
