// Stand-in for the MiniJSON plug-in (Json.Serialize / Json.Deserialize), written for this project on top
// of System.Text.Json. It reads JSON into Dictionary<string, object>, List<object>, string, long (whole
// numbers), double, bool and null, as the game's JSON helpers expect.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>The value of a JSON text, or null when the text is not valid JSON.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var doc = JsonDocument.Parse(json))
					return Read(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject())
						dict[p.Name] = Read(p.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in e.EnumerateArray())
						list.Add(Read(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>JSON text of dictionaries, lists, strings, numbers, booleans and null; any other object is written as its string.</summary>
		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null:
					w.WriteNullValue();
					break;
				case string s:
					w.WriteStringValue(s);
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry kv in dict)
					{
						w.WritePropertyName(kv.Key.ToString());
						Write(w, kv.Value);
					}
					w.WriteEndObject();
					break;
				case IEnumerable list:
					w.WriteStartArray();
					foreach (var item in list)
						Write(w, item);
					w.WriteEndArray();
					break;
				case char c:
					w.WriteStringValue(c.ToString());
					break;
				case float f:
					w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture));
					break;
				case double d:
					w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture));
					break;
				case decimal m:
					w.WriteNumberValue(m);
					break;
				default:
					if (value.GetType().IsPrimitive)
						w.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
					else
						w.WriteStringValue(value.ToString());
					break;
			}
		}
	}
}
