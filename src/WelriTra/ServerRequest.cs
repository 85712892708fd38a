using System;
using System.Collections.Generic;

namespace WelriTra
{
	/// <summary>
	/// A request sent to the API server, kept until its answer is handled so that it can be sent
	/// again after a connection issue.
	/// </summary>
	public class ServerRequest
	{
		public ServerRequest(RequestArguments requestArgs, Action<Dictionary<string, object>> successCallback, Action<string> errorCallback)
		{
			RequestArgs = requestArgs;
			SuccessCallback = successCallback;
			ErrorCallback = errorCallback;
		}

		/// <summary>
		/// Set once the server answered, even with an error.
		/// </summary>
		public bool responseReceived;

		public RequestArguments RequestArgs { get; private set; }
		public Action<Dictionary<string, object>> SuccessCallback { get; private set; }
		public Action<string> ErrorCallback { get; private set; }
	}
}
