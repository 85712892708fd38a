/*
 * Checks connectivity in two ways. IsInternetReachable reads Unity's reachability flag at once.
 * The two Test coroutines fetch a host, either google.com or ServerConnection.ServerUrl, through
 * TestHostReachability and report true or false through a callback. Each starts the inner
 * coroutine on ServerConnection.Instance, which must exist, then waits on a local Result that the
 * inner callback changes from Pending. PossibleConnexionErrors holds message fragments that
 * indicate a host could not be resolved.
 */
using System;
using UnityEngine;
using System.Collections;
using Tools;

namespace WelriTra
{
	public class ConnectionWatcher
	{
		public static string[] PossibleConnexionErrors = new string[] {
			"Couldn't resolve host 'game-server.example'",
			"Could not resolve host: api.game-server.example",
			"t resolve host",
			"java.net.UnknowHostException",
		 	"Unable to resolve host"
		};
		
		/// <summary>
		/// Pending is the state a test stays in until its inner callback fires. The outer coroutine
		/// leaves its wait only on Success or Failure.
		/// </summary>
		private enum Result{
			Pending,
			Success,
			Failure
		};

		public static bool IsInternetReachable
		{
			get
			{
				// Only NotReachable gives false. A carrier or local network connection counts as
				// reachable even if the internet behind it is not.
				if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable) {
					return false;
				}
				return true;
			}
		}

		public static IEnumerator TestInternetConnection(System.Action<bool> callback)
		{
			Result google = Result.Pending;
			
			ServerConnection.Instance.StartCoroutine(TestHostReachability("google.com", (bool success) => {
				if (success) {
					google = Result.Success;
				} else {
					google = Result.Failure; 
				} 
			}));
			
			// WaitWhile checks the lambda every frame and ends once the callback has replaced
			// Pending.
			yield return new WaitWhile(() => google == Result.Pending);
			
			if (google == Result.Success) {
				callback(true);
			} else {
				callback(false);
			}
		}
		
		public static IEnumerator TestWelritraServer(System.Action<bool> callback)
		{
			Result welritra = Result.Pending;
			
			ServerConnection.Instance.StartCoroutine(TestHostReachability(ServerConnection.ServerUrl, (bool success) => {
				if (success) {
					welritra = Result.Success;
				} else {
					welritra = Result.Failure; 
				} 
			}));
			
			yield return new WaitWhile(() => welritra == Result.Pending);
			
			if (welritra == Result.Success) {
				callback(true);
			} else {
				callback(false);
			}
		}
		
		private static IEnumerator TestHostReachability(string hostUrl, System.Action<bool> callback)
		{
			WWW www = new WWW(hostUrl);
			
			yield return new WaitUntil(() => www.isDone);
		
			// A null error counts as success and any non-null error counts as failure. The
			// response body is never examined.
			if (www.error == null) {
				callback(true);
			} else {
				callback (false);
			}
		}
	}

}
