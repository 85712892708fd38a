// Stand-in for the rest of the Adjust SDK (namespace com.adjust.sdk) that src/com/adjust/sdk leans on.
// The attribution service can't be had here: Adjust.start keeps the configuration, and an attribution
// change reaches the game only when a test reports one (ReportAttributionForTests). The JSON reading
// (JSON, JSONNode, JSONClass) and the AdjustUtils helpers are small replacements that do real work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string trackerToken { get; set; }
		public string trackerName { get; set; }
		public string network { get; set; }
		public string campaign { get; set; }
		public string adgroup { get; set; }
		public string creative { get; set; }
		public string adid { get; set; }
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public AdjustLogLevel LogLevel { get; private set; }
		internal Action<AdjustAttribution> AttributionChanged { get; private set; }

		public void setLogLevel(AdjustLogLevel logLevel)
		{
			LogLevel = logLevel;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName = "Adjust")
		{
			AttributionChanged = attributionChangedDelegate;
		}
	}

	public static class Adjust
	{
		static AdjustConfig s_Config;

		public static void start(AdjustConfig adjustConfig)
		{
			s_Config = adjustConfig;
			UnityEngine.Debug.Log("Adjust started for app " + adjustConfig.AppToken + " (" + adjustConfig.Environment + ")");
		}

		/// <summary>For tests only: the attribution service reports a changed attribution.</summary>
		public static void ReportAttributionForTests(AdjustAttribution attribution)
		{
			if (s_Config != null && s_Config.AttributionChanged != null)
				s_Config.AttributionChanged(attribution);
		}
	}

	public static class AdjustUtils
	{
		public static string KeyAdid = "adid";
		public static string KeyMessage = "message";
		public static string KeyTimestamp = "timestamp";
		public static string KeyWillRetry = "willRetry";
		public static string KeyJsonResponse = "jsonResponse";

		public static string TryGetValue(Dictionary<string, string> dictionary, string key)
		{
			string value;
			return dictionary != null && dictionary.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>The text of a member of a JSON object, null when it is missing.</summary>
		public static string GetJsonString(JSONNode node, string key)
		{
			var member = node == null ? null : node[key];
			return member == null ? null : member.Value;
		}

		/// <summary>Copies a JSON object: nested objects become dictionaries, other values their text.</summary>
		public static void WriteJsonResponseDictionary(JSONClass jsonObject, Dictionary<string, object> output)
		{
			if (jsonObject == null)
				return;
			foreach (var kv in jsonObject.Members)
			{
				var child = kv.Value.AsObject;
				if (child != null)
				{
					var nested = new Dictionary<string, object>();
					WriteJsonResponseDictionary(child, nested);
					output[kv.Key] = nested;
				}
				else
				{
					output[kv.Key] = kv.Value.Value;
				}
			}
		}

		/// <summary>The dictionary as compact JSON text, null for no dictionary.</summary>
		public static string GetJsonResponseCompact(Dictionary<string, object> dictionary)
		{
			return dictionary == null ? null : MiniJSON.Json.Serialize(dictionary);
		}
	}

	public static class JSON
	{
		/// <summary>The parsed node, or null when the text is not valid JSON.</summary>
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrEmpty(aJSON))
				return null;
			try
			{
				using (var doc = JsonDocument.Parse(aJSON))
					return JSONNode.From(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}
	}

	public class JSONNode
	{
		string _value;

		/// <summary>The text of a value; the raw JSON of an object or array.</summary>
		public virtual string Value { get { return _value; } }

		public virtual JSONNode this[string key] { get { return null; } }

		public JSONClass AsObject { get { return this as JSONClass; } }

		internal static JSONNode From(JsonElement e)
		{
			if (e.ValueKind == JsonValueKind.Object)
			{
				var obj = new JSONClass { _value = e.GetRawText() };
				foreach (var p in e.EnumerateObject())
					obj.Members.Add(new KeyValuePair<string, JSONNode>(p.Name, From(p.Value)));
				return obj;
			}
			return new JSONNode { _value = e.ValueKind == JsonValueKind.String ? e.GetString() : e.ValueKind == JsonValueKind.Null ? null : e.GetRawText() };
		}
	}

	public class JSONClass : JSONNode
	{
		internal readonly List<KeyValuePair<string, JSONNode>> Members = new List<KeyValuePair<string, JSONNode>>();

		public override JSONNode this[string key]
		{
			get { return Members.Where(m => m.Key == key).Select(m => m.Value).FirstOrDefault(); }
		}
	}
}
