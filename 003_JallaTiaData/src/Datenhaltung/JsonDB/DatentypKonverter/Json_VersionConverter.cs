using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace JallaTia.Data.Datenhaltung.JsonDB.DatentypKonverter
{
	// Man muss ein Konverter für da Nulltolerante JSON geben
	public class JsonVersionConverter : Newtonsoft.Json.JsonConverter
	{
		

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Version);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.StartObject)
			{
				var valDict = serializer.Deserialize<Dictionary<string, int>>(reader);

				return new Version(valDict["Major"], valDict["Minor"], valDict["Build"], valDict["Revision"]);
			}
			if (reader.TokenType == JsonToken.String)
			{
				
				// An ill-formed string throws from the Version constructor.
				return new Version(reader.Value.ToString());
			}
			// Any other token, JSON null included, yields null.
			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}

	public class SystemTextJsonVersionConverter : System.Text.Json.Serialization.JsonConverter<Version>
	{
		public override Version Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
		{
			if (reader.TokenType == JsonTokenType.String)
			{
				// A string that fails TryParse falls through to the JsonException below instead of
				// returning null.
				if (Version.TryParse(reader.GetString(), out var val))
				{
					return val;
				}
			}
			else if (reader.TokenType == JsonTokenType.StartObject)
			{
				var valDict = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, int>>(ref reader);

				return new Version(valDict["Major"], valDict["Minor"], valDict["Build"], valDict["Revision"]);
			}
			throw new System.Text.Json.JsonException($"Unable to convert value to {typeToConvert}");
		}

		public override void Write(Utf8JsonWriter writer, Version value, JsonSerializerOptions options)
		{
			throw new NotSupportedException();
		}
	}
}
