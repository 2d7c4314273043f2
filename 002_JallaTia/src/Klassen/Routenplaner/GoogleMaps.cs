/*
 * Computes the road distance in kilometres between two coordinates through a directions web
 * service whose base address comes from Einstellungen.RoutenplanerAdresse. Both points are
 * converted to geographic degrees and sent as origin and destination. The first leg's distance in
 * metres is divided by 1000. A status other than OK gives 0, and any exception is logged and gives
 * null.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json.Linq;

using Serilog;

using IXRITRA.Logging;

using JallaTia.Klassen;

using JallaTia.Data.Datenhaltung;

using static JallaTia.Konstanten;
using System.Globalization;
using System.Text.RegularExpressions;

namespace JallaTia.Klassen.Routenplaner
{
	public class GoogleMaps : IRoutenplaner
	{
		
		ILogger log { get; } = SerilogExtension.Logger.ForContext<GoogleMaps>();

		string _key = "<GOOGLE_MAPS_API_KEY>";

		string _output = "json";
		
		string _Path = "";

		/// <summary>
		/// A computed property, so a changed setting applies on the next call. The result is the
		/// base address followed by "json?origin=…&amp;destination=…&amp;key=…".
		/// </summary>
		string _requestFormat => Einstellungen.RoutenplanerAdresse + "{0}?{1}&key={2}";

		string parseUnicode(string s)
		{
			string ret = s;
			//find all matches of string that looks like: \u00fc.  First char is optional.  The string within parenthesis is what we capture, the hex code.
			for (var m = Regex.Match(s, @"[^\\]\\u([0-9abcdef]{4})", RegexOptions.IgnoreCase); m != null && m.Success; m = m.NextMatch())
			{
				int code = Convert.ToInt32(m.Groups[1].Value, 16); //convert hex string to int
				ret = ret.Replace(m.Value.Substring(1), Convert.ToChar(code).ToString());  //Substring removes the optional 1st char that was matched that is not part of our hex code
			}
			return ret;
		}
		public async Task<double?> BerechneEntfernungAsync(Koordinate startAddress, Koordinate endAddress)
		{
			SerilogExtension.TraceStart(log, nameof(BerechneEntfernungAsync));

			log.Debug("startAddress {@0} endAddress {@1}", startAddress, endAddress);

			startAddress = startAddress.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
			endAddress = endAddress.ConvertKoordinate(Koordinate.KoordSystem.Geogr);

			log.Debug("startAddress {@0} endAddress {@1}", startAddress, endAddress);

			var formatProvider = new NumberFormatInfo()
			{
				NumberDecimalSeparator = "."
			};

			// The point decimal separator keeps the numbers valid in the query on devices whose
			// culture uses a comma.
			_Path = "origin=" + startAddress.X.ToString(formatProvider) + "," + startAddress.Y.ToString(formatProvider) +
						  "&destination=" + endAddress.X.ToString(formatProvider) + "," + endAddress.Y.ToString(formatProvider);

			try
			{
				string GoogleMapsPath = HttpUtility.UrlPathEncode(_Path);

				string request = string.Format(_requestFormat, _output, GoogleMapsPath, _key);

				string json = await Konstanten.HttpClient.GetStringAsync(request);

				json = parseUnicode(json);

				var jsonObject = JObject.Parse(json);

				double Entfernung = 0;

				{
					if ((string)jsonObject["status"] == "OK")
					{
						// distance
						double.TryParse(jsonObject["routes"][0]["legs"][0]["distance"]["value"].ToString(), out double distance);

						Entfernung = distance;
					}
				}

				// The value arrives in metres, so 12345 becomes 12.345.
				Entfernung /= 1000;

				return Entfernung;
			}
			catch (Exception ex)
            {
				log.Error(ex, nameof(BerechneEntfernungAsync));
				return null;
			}
		}
	}
}
