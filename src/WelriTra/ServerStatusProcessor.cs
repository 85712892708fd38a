/*
 * Reads an optional "serverStatus" dictionary from a response into a new ServerStatus and stores
 * it in ServerConnection.ServerStatus. If the dictionary is missing, the previous status is kept.
 */
using System.Collections.Generic;
using Tools;
using WelriTra.Data;

namespace WelriTra
{
	public class ServerStatusProcessor : IResponseProcessor
	{
		public void Process (Dictionary<string, object> data)
		{
			if (!data.ContainsKey ("serverStatus")) {
				return;
			}
			// The "as" cast yields null for a value that is not a dictionary, so a wrongly typed
			// value is ignored just like a missing key.
			Dictionary<string, object> serverStatusDic = data ["serverStatus"] as Dictionary<string, object>; 
			
			if (serverStatusDic == null) {
				return;
			}
			ServerStatus serverStatus = new ServerStatus ();
			
			JsonSerialization.DeserializeFlaggedProperties (serverStatus, serverStatusDic, true);
			
			ServerConnection.ServerStatus = serverStatus;
		}
	}
}
