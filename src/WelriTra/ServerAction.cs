/*
 * Wraps a server call built from a method name, an endpoint, parameters and optional success and
 * error callbacks. The properties are set only in the constructor. The constructor copies the
 * caller's parameters and adds the stored username and password unless the caller supplied either
 * key.
 */
using System.Collections.Generic;
using System;

namespace WelriTra
{
	public class ServerAction : IServerAction
	{
		#region IServerAction implementation
	
		private string _actionName;
		public string ActionName {
			get { return _actionName; }
			private set { _actionName = value; }
		}

		private bool _requiredSignIn;

		private string _actionURL;
		public string ApiEndpoint {
			get { return _actionURL; }
			private set { _actionURL = value; }
		}
		
		private Dictionary<string, object> _parameters;
		public Dictionary<string, object> Parameters {
			get { return _parameters; }
			private set { _parameters = value; }
		}

		private Action<Dictionary<string, object>> _successCallback;
		public Action<Dictionary<string, object>> SuccessCallback {
			get { return _successCallback; }
			private set { _successCallback = value; }
		}

		private Action<ErrorResponse> _errorCallback;

		public Action<ErrorResponse> ErrorCallback 
		{
			get { return _errorCallback; } 
			private set { _errorCallback = value; }
		}

		/// <summary>
		/// scriptUrl becomes ApiEndpoint. Callbacks left out stay null.
		/// </summary>
		public ServerAction (string actionName, string scriptUrl, Dictionary<string, object> parameters = null, Action<Dictionary<string, object>> successCallback = null, Action<ErrorResponse> failureCallback = null)
		{
			ActionName = actionName;
			ApiEndpoint = scriptUrl;
			SuccessCallback = successCallback;
			ErrorCallback = failureCallback;

			// A copy, so the caller's dictionary does not keep the credentials of this moment.
			parameters = parameters == null ? new Dictionary <string, object> () : new Dictionary <string, object> (parameters);
			
			// The credentials are added only when both keys are absent. For example, a caller that
			// passes only "username" gets no password added. The credentials are read now, so
			// later changes in ServerConnection do not reach this action.
			if (!parameters.ContainsKey ("username") && !parameters.ContainsKey ("password")) {
				parameters.Add ("username", ServerConnection.EmailOrUsername);
				parameters.Add ("password", ServerConnection.Password);
			}

			Parameters = parameters;
		}
		
		#endregion
	}
}
