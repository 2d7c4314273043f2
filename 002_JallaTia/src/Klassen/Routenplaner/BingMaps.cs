using System;
using System.Collections.Generic;
using System.Linq;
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
	public class BingMaps : IRoutenplaner
	{

		ILogger log = Log.Logger.ForContext<BingMaps>();

		string _key = "<BING_MAPS_API_KEY>";

		string _output = "json";

		string _Path = "";

		string _requestFormat = "https://dev.virtualearth.net/REST/V1/Routes?wp.0={0}&wp.1={1}&key={2}&optimize=distance";

		/// <summary>
		/// The regex needs one character before the backslash, so an escape at the very start of
		/// the text is not replaced, and a doubled backslash is skipped.
		/// </summary>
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

			// Both points are converted to geographic degrees before their X (latitude) and Y
			// (longitude) are put into the request as waypoints.
			startAddress = startAddress.ConvertKoordinate(Koordinate.KoordSystem.Geogr);
			endAddress = endAddress.ConvertKoordinate(Koordinate.KoordSystem.Geogr);

			log.Debug("startAddress {@0} endAddress {@1}", startAddress, endAddress);

			// A point is forced as decimal separator so a German device culture does not write
			// commas into the coordinate pairs.
			var formatProvider = new NumberFormatInfo()
			{
				NumberDecimalSeparator = "."
			};

			var requestArgs = new List<string>()
			{
				startAddress.X.ToString(formatProvider) + "," + startAddress.Y.ToString(formatProvider),
				endAddress.X.ToString(formatProvider) + "," + endAddress.Y.ToString(formatProvider),
				_key
			};

			_Path = string.Format(_requestFormat, requestArgs.ToArray());

			try
			{
				string BingMapsPath = HttpUtility.UrlPathEncode(_Path);

				string json = await Konstanten.HttpClient.GetStringAsync(BingMapsPath);

				json = parseUnicode(json);

				var jsonObject = JObject.Parse(json);

				double distanceTravel = 0;

				// Any status other than OK yields 0 rather than null; null is returned only when
				// an exception is thrown.
				if ((string)jsonObject["statusDescription"] == "OK")
				{
					var currentDistance = jsonObject["resourceSets"]
											.SelectMany(rs => rs["resources"])
											.Select(r => (double)r["travelDistance"])
											.ToArray();

					// Of all routes returned, the shortest travel distance is used; with no routes
					// the result stays 0.
					if (currentDistance.Any())
						distanceTravel = currentDistance.OrderBy(x => x).First();
				}

				return distanceTravel;
			}
			catch (Exception ex)
			{
				log.Error(ex, nameof(BerechneEntfernungAsync));
				return null;
			}
		}
	}
}
