/*
 * A coroutine that sends an IServerAction through ServerConnection and sorts the answer. A
 * transport error is a ConnectionError, and a body that is not a JSON object is an
 * InvalidResponse. An object with an "error" key is a ServerError, and any other object goes to
 * ServerConnection.ProcessResponse and then to the success callback. It must be run as a
 * coroutine, since it waits on the request frame by frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tools;

namespace WelriTra
{
	public static class ServerInteracter
	{
		/// <summary>
		/// Sends the action as ServerConnection sends its requests (same form fields, password
		/// hashed) and calls exactly one of its callbacks with the answer.
		/// </summary>
		public static IEnumerator ExecuteRequest(IServerAction action)
		{
			// The parameters are copied, so hashing the password leaves the action's own
			// dictionary unchanged.
			var parameters = action.Parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(action.Parameters);
			if (parameters.ContainsKey("password"))
			{
				parameters["password"] = ServerConnection.HashPassword(parameters["password"] as string);
			}

			WWW request = ServerConnection.CreateRequest(new RequestArguments { MethodName = action.ActionName, Parameters = parameters, NoCredentials = true });
			while (!request.isDone)
			{
				yield return null;
			}

			if (!string.IsNullOrEmpty(request.error))
			{
				// When the internet is unreachable, the request's error text is replaced by the
				// localised connection message; any message containing a known connection error
				// then becomes CONNEXION_ERROR.
				string errorMsg = ConnectionWatcher.IsInternetReachable ? request.error : Localisation.GetLocalisedConnexionErrorMsg();
				if (ConnectionWatcher.PossibleConnexionErrors.Any(err => errorMsg.Contains(err)))
				{
					errorMsg = "CONNEXION_ERROR";
				}
				Fail(action, ErrorType.ConnectionError, errorMsg);
				yield break;
			}

			Debug.Log(action.ActionName + " -> " + request.text);
			var jsonDict = JsonSerialization.DeserializeJson(request.text) as Dictionary<string, object>;
			if (jsonDict == null)
			{
				Fail(action, ErrorType.InvalidResponse, "Invalid response data ->" + request.text);
			}
			else if (jsonDict.ContainsKey("error"))
			{
				string serverError = jsonDict["error"] as string;
				Fail(action, ErrorType.ServerError, string.IsNullOrEmpty(serverError) ? "Unknown response data error ->" + request.text : serverError);
			}
			else
			{
				ServerConnection.ProcessResponse(jsonDict);
				if (action.SuccessCallback != null)
				{
					action.SuccessCallback(jsonDict);
				}
			}
		}

		/// <summary>
		/// Every failure is logged, but it is reported only if the action has an error callback.
		/// </summary>
		static void Fail(IServerAction action, ErrorType type, string message)
		{
			Debug.LogError(action.ActionName + " error: " + message);
			if (action.ErrorCallback != null)
			{
				action.ErrorCallback(new ErrorResponse(type, message));
			}
		}
	}
}
