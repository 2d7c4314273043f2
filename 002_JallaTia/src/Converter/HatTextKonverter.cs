/*
 * Turns a bound value into true when its text, after trimming, is not empty, and false otherwise.
 */
using IXRITRA.Logging;

using Serilog;

using System;
using System.Globalization;

using Xamarin.Forms;

namespace JallaTia.Converter
{
    public class HatTextKonverter : IValueConverter
    {
		#region Felder

		static readonly ILogger log = Log.ForContext<HatTextKonverter>();

		#endregion Felder

		#region Methoden

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            log.TraceStart();

            try
            {
                // Null, "" and "   " give false; any other object is judged by its ToString.
                if (value != null && value.ToString().Trim().Length > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            { log.Error(ex); }

            // Reached only after an exception, since both branches of the try return.
            log.TraceStop();

            return false;
        }

        /// <summary>
        /// One-way only: ConvertBack always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion Methoden
    }
}
