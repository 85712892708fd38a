/*
 * Sends Adjust attribution data to the game server and keeps a retry copy in PlayerPrefs when the
 * send fails. Start runs once per process: it configures the Adjust SDK with an
 * attribution-changed callback and, if a saved copy exists, schedules a delayed resend.
 * Attribution callbacks and the resend both go through SendData, whose server response decides the
 * stored copy. On success the copy is deleted; on failure the last data sent is written back under
 * the same PlayerPrefs key.
 */
using System.Collections;
using System.Collections.Generic;
using com.adjust.sdk;
using WelriTra;
using Tools;
using UnityEngine;

public class AdjustIntegration : MonoBehaviour {

	/// <summary>
	/// Static, so the guard holds for every instance in the process and not just this component.
	/// </summary>
	private static bool _started = false;
	private Dictionary<string, object> _adjustAttributionData;

	void Start() 
	{
		if(_started)// workaround to singleton awake, which isn't working here since the script is on GameObject that is already DontDestroyOnLoad
		{
			return;
		}

		_started = true;

		string appToken = "YOUR_ADJUST_APP_TOKEN";

		Debug.LogWarning("INIT adjust start");

		AdjustConfig config = new AdjustConfig (appToken, AdjustEnvironment.Production);

		config.setLogLevel (AdjustLogLevel.Verbose); 

		config.setAttributionChangedDelegate(this.AttributionChangedDelegate, "Adjust");

		Adjust.start (config);

		Debug.LogWarning("INIT adjust end");

		// Data left over from an earlier failed send is retried here as well as on new callbacks.
		if(HasSavedData())
		{
			StartCoroutine(SendSavedDataDelayed());
		}
	}

    /// <summary>
    /// After 8 real-time seconds it checks again, because an attribution callback in the meantime
    /// deletes the saved copy and sends fresh data itself.
    /// </summary>
    private IEnumerator SendSavedDataDelayed()
    {
		yield return new WaitForSecondsRealtime(8f);

		if(HasSavedData())
		{
			var attrData = LoadSavedData();
			// Kept in the field so that a failed resend can save the same data again in Failure.
			_adjustAttributionData = attrData;
			SendData(attrData);
		}
    }

	private void AttributionChangedDelegate(AdjustAttribution attribution)
	{
		Debug.LogWarning("Attribution change callback from Adjust - transmitting attribution data to server");

		_adjustAttributionData = new Dictionary<string, object>()
		{
			{"adjust_network", attribution.network},
			{"adjust_campaign", attribution.campaign},
			{"adjust_adgroup", attribution.adgroup},
			{"adjust_adid", attribution.adid},
			{"adjust_creative", attribution.creative},
			{"adjust_tracker_name", attribution.trackerName},
			{"adjust_tracker_token", attribution.trackerToken}
		};

		// The saved copy is deleted before sending; only a server error writes it back.
		ClearSavedData();
		SendData(_adjustAttributionData);
	}

	private void SendData(Dictionary<string, object> attributionData)
	{
		var action = new ServerAction(
			"adjust_attribution_changed",
			ServerConnection.ApiPath,
			attributionData,
			(response) =>
			{
				Success();
			},
			(error) =>
			{
				Failure();
			});

		WelriTra.ActionManager.ExecuteAction(action);
	}

	private void Success()
	{
		Debug.LogWarning("successfully sent attribution data from adjust");

		ClearSavedData();
	}

	private void Failure()
	{
		Debug.LogError("Error from server after sending attibution data from adjust");

		// Saves whatever the field holds when the response arrives, which is the most recent data
		// set by the callback or the resend.
		SaveData(_adjustAttributionData);
	}

	private void SaveData(Dictionary<string, object> data)
	{
		string json = JsonSerialization.SerializeToJson(data);

		PlayerPrefs.SetString("attributionData", json);
		PlayerPrefs.Save();
	}

	private void ClearSavedData()
	{
		Debug.LogWarning("Clearing saved attribution data");

		PlayerPrefs.DeleteKey("attributionData");
	}

	private bool HasSavedData()
	{
		return PlayerPrefs.HasKey("attributionData");
	}

	private Dictionary<string, object> LoadSavedData()
	{
		Debug.LogWarning("Retriving saved attribution data");

		string json = PlayerPrefs.GetString("attributionData");

		// The cast yields null when the stored JSON is not an object, and callers pass that null
		// straight to SendData.
		var data = JsonSerialization.DeserializeJson(json, string.Empty) as Dictionary<string, object>;

		if(data == null)
		{
			Debug.LogError("Could not deserialize saved attribution data");
		}

		return data;
	}
}
