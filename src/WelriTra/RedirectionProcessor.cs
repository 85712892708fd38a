/*
 * When a response holds "apiEndpointRedirection" with a path different from the current ApiPath,
 * it switches ServerConnection.ApiPath, logs out and reloads the "Start" scene.
 */
using System.Collections.Generic;
using WelriTra;
using UnityEngine;
using Tools;

namespace WelriTra
{
	public class RedirectionProcessor : IResponseProcessor
	{
		public void Process (Dictionary<string, object> data)
		{
			string apiPath = JsonHelper.GetTypedValue<string> (data, "apiEndpointRedirection");
			
			// Comparing with the current path stops a response that repeats the redirect from
			// restarting the game again.
			if (apiPath == null || apiPath == ServerConnection.ApiPath) {
				return;
			}
			
			Debug.LogWarning ("Redirection detected! connecting to " + apiPath);		
			
			ServerConnection.ApiPath = apiPath;
			Restart ();
			
		}

		private void Restart ()
		{
			ServerConnection.Logout ();
			Loading.LoadScene ("Start");
		}
	}
}
