/*
 * Fetches the player's pending server notifications and turns each into a popup. The class is an
 * IServerAction with null Parameters whose callbacks point at its own handlers. On success it
 * checks that a PopupDisplayer exists and logs the raw response. It then converts every entry of
 * the "notifications" array into a ServerNotification and registers each one with the displayer.
 * Errors are only logged.
 */
using System;

using System.Linq;

using UnityEngine;


using System.Collections.Generic;

using WelriTra;
using Tools;
using WelriTra.Data;

namespace WelriTra
{

	public class ActionGetNotifications : IServerAction
	{
		public ActionGetNotifications()
		{
		}
		
		public string ActionName { 
			get { return Methods.ListNotifications; }
		}
		
		public string ApiEndpoint {
			get { return ServerConnection.ApiPath; }
		}
		
		public Dictionary<string, object> Parameters {
			get { return null; }
		}
		
		public Action<Dictionary<string, object>> SuccessCallback {
			get { return OnSuccess; }
		}

		public Action<ErrorResponse> ErrorCallback 
		{ 
			get { return OnError; }
		}
		
		public void OnSuccess (Dictionary<string, object> jsonDict)
		{
			// Checked before any parsing, so a response that arrives with no displayer in the
			// scene is dropped whole rather than half processed.
			if (UnityEngine.Object.FindObjectOfType<PopupDisplayer> () == null) {
				Debug.LogError ("No PopupDisplayer available, returning.");
				return;
			}
			Debug.Log ("Success: " + JsonSerialization.SerializeToJson (jsonDict));

		
			Dictionary<string, object> dict = new Dictionary <string, object>();
            
			List<object> notificationsList = JsonHelper.GetArrayValue (jsonDict, "notifications");
            ServerNotification [] notifications = new ServerNotification [notificationsList.Count()];

			for (int i = 0; i < notificationsList.Count(); i++) {
				// Each array element is stored under its index as a key, such as "0" or "1", so
				// that JsonHelper.GetDictionnaryValue can read it back as a dictionary. The
				// indexes are unique, so Add never meets a duplicate key.
				dict.Add( i.ToString(), notificationsList[i] );

				Dictionary<string, object> notificationDict = JsonHelper.GetDictionnaryValue ( dict, i.ToString() );
				notifications [i] = ServerNotification.CreateFromJsonDict (notificationDict);
			}
			
			foreach (ServerNotification notification in notifications) {
				// The displayer is looked up again for each notification instead of reusing the
				// one checked above.
				UnityEngine.Object.FindObjectOfType<PopupDisplayer> ().RegisterNotificationPopup (notification);
			}
		}

		private void OnError(ErrorResponse errorResponse)
		{
			Debug.LogError("Failure");
			Debug.LogError ( errorResponse.Message);
		}
	}
}
