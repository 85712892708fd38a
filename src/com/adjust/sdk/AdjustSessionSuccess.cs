/*
 * Holds a successful session report: adid, message, timestamp and the parsed JSON response. One
 * constructor reads a string-to-string map and another reads one JSON string. Both set the strings
 * first and create JsonResponse only when the response parses to a JSON object, so it stays null
 * when the response is absent or not an object.
 */
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public class AdjustSessionSuccess
	{
		public AdjustSessionSuccess() {}
		public AdjustSessionSuccess(Dictionary<string, string> sessionSuccessDataMap)
		{
			// A null map leaves every property null.
			if (sessionSuccessDataMap == null) return;
			Adid = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyAdid);
			Message = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyMessage);
			Timestamp = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyTimestamp);

			var jsonResponseString = AdjustUtils.TryGetValue(
				sessionSuccessDataMap, AdjustUtils.KeyJsonResponse);
			// The map carries the response as JSON text, so it is parsed on its own.
			JSONNode jsonResponse = JSON.Parse(jsonResponseString);
			if (jsonResponse == null) return;
			if (jsonResponse.AsObject == null) return;
			JsonResponse = new Dictionary<string, object>();
			AdjustUtils.WriteJsonResponseDictionary(jsonResponse.AsObject, JsonResponse);
		}

		public AdjustSessionSuccess(string jsonString)
		{
			JSONNode sessionObject = JSON.Parse(jsonString);
			// Text that does not parse leaves all properties unset.
			if (sessionObject == null) return;
			Adid = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyAdid);
			Message = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyMessage);
			Timestamp = AdjustUtils.GetJsonString(sessionObject, AdjustUtils.KeyTimestamp);
			// Here the response is a nested node of the parsed session, not separate text.
			JSONNode jsonResponseObject = sessionObject[AdjustUtils.KeyJsonResponse];
			if (jsonResponseObject == null) return;
			if (jsonResponseObject.AsObject == null) return;
			JsonResponse = new Dictionary<string, object>();
			AdjustUtils.WriteJsonResponseDictionary(jsonResponseObject.AsObject, JsonResponse);
			}

		public string Adid { get; set; }
		public string Message { get; set; }
		public string Timestamp { get; set; }
		public Dictionary<string, object> JsonResponse { get; set; }

		/// <summary>
		/// Overwrites JsonResponse with a fresh dictionary filled from the parsed text.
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
			return AdjustUtils.GetJsonResponseCompact(JsonResponse);
		}
	}
}
