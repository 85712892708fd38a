/*
 * Holds a failed session report: adid, message, timestamp, a retry flag and the parsed JSON
 * response. One constructor reads a string-to-string map and another reads one JSON string. Both
 * fill the simple fields first and build JsonResponse only when the response parses to a JSON
 * object, leaving it null otherwise. GetJsonResponse turns the dictionary back into compact text.
 */
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class AdjustSessionFailure
	{
		public AdjustSessionFailure() {}

		public AdjustSessionFailure(Dictionary<string, string> sessionFailureDataMap)
		{
			// A null map leaves every property at its default: null strings and WillRetry false.
			if (sessionFailureDataMap == null) return;

			Adid = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyAdid);
			Message = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyMessage);
			Timestamp = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyTimestamp);

			bool willRetryOut;
			// A missing or non-boolean value leaves WillRetry false instead of throwing.
			if (Boolean.TryParse(AdjustUtils.TryGetValue(
					sessionFailureDataMap, AdjustUtils.KeyWillRetry), out willRetryOut))
			{
				WillRetry = willRetryOut;
			}
			var jsonResponseString = AdjustUtils.TryGetValue(sessionFailureDataMap,
				AdjustUtils.KeyJsonResponse);
			// In the map form, the response arrives as nested JSON text and must be parsed
			// separately.
			JSONNode jsonResponse = JSON.Parse(jsonResponseString);
			if (jsonResponse == null) return;
			if (jsonResponse.AsObject == null) return;
			JsonResponse = new Dictionary<string, object>();
			AdjustUtils.WriteJsonResponseDictionary(jsonResponse.AsObject, JsonResponse);
		}

		public AdjustSessionFailure(string jsonString)
		{
			JSONNode sessionObject = JSON.Parse(jsonString);
			if (sessionObject == null) return;
			Adid = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyAdid);
			Message = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyMessage);
			Timestamp = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyTimestamp);
			// Unlike the map path, Convert.ToBoolean throws FormatException for text other than
			// true or false.
			WillRetry = Convert.ToBoolean(AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyWillRetry));
			// In this form, the response is a nested object read straight from the parsed session.
			JSONNode jsonResponseObject = sessionObject[AdjustUtils.KeyJsonResponse];
			if (jsonResponseObject == null) return;
			if (jsonResponseObject.AsObject == null) return;
			JsonResponse = new Dictionary<string, object>();
			AdjustUtils.WriteJsonResponseDictionary(jsonResponseObject.AsObject, JsonResponse);
		}

		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public bool WillRetry { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		/// <summary>
		/// Replaces any existing JsonResponse with a new dictionary built from the given text.
		/// </summary>
		public void BuildJsonResponseFromString(string jsonResponseString)
		{
			JSONNode jsonResponse = JSON.Parse(jsonResponseString);
			if (jsonResponse == null) return;
			JsonResponse = new Dictionary<string, object>();
			AdjustUtils.WriteJsonResponseDictionary(jsonResponse.AsObject, JsonResponse);
		}

		public string GetJsonResponse()
		{
			// Formatting of the dictionary is done by AdjustUtils.
			return AdjustUtils.GetJsonResponseCompact(JsonResponse);
		}
	}
}
