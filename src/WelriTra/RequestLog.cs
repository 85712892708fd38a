/*
 * Records one request: method, base URL, parameters, response, error and its WWW object, plus a
 * link field marked LinkButton.
 */
using System;
using UnityEngine;

namespace WelriTra
{
	[Serializable]
	public class RequestLog
	{
		public string Method;
		public string BaseUrl;
		public string Parameters;
		public string Response;
		public string Error;
		public WWW Request;

		[LinkButton]
		public string SymfonyProfilerLink;
		
	}
}
