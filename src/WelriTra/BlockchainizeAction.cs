/*
 * Asks the server to blockchainize one owned card, sent as "owned_card_id" from the card level's
 * InstanceId. Both callbacks are plain settable properties that the caller assigns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelriTra
{
	public class BlockchainizeAction : IServerAction
	{		
		public BlockchainizeAction(Data.PlayerCardLevel playerCardLevel)
		{
			_parameters.Add ("owned_card_id", playerCardLevel.InstanceId);
		}
			
		public string ActionName { 
			get { return Methods.BlockchainizeCard; }
		}
		
		public string ApiEndpoint {
			get { return ServerConnection.ApiPath; }
		}
	
		/// <summary>
		/// Field initializers run before the constructor body, so this dictionary already exists
		/// when the constructor adds the card id.
		/// </summary>
		private Dictionary<string, object> _parameters = new Dictionary <string, object>();
		public Dictionary<string, object> Parameters {
			get { return _parameters; }
		}

		public Action<Dictionary<string, object>> SuccessCallback { 
			get; set;
		}
		
		public Action<ErrorResponse> ErrorCallback 
		{ 
			get; set;
		}
		
		public void OnSuccess (Dictionary<string, object> jsonDict)
		{
			
			Debug.Log ("Did I just blockchainized ?!");

		}
		
		private void OnError(ErrorResponse errorResponse)
		{
			Debug.LogError("Blockchainization Failure");
			Debug.LogError ( errorResponse.Message);
		}
	}
}
