/*
 * Logs the player in on the server and loads the data the game needs before reporting success.
 * AutoLogin takes the stored credentials, first creating a lazy account when both are empty, then
 * reads the credentials again and calls Log. Log stores the credentials, calls Logout, and
 * refreshes player info; only if that succeeds does it run the card, map and collection refreshes
 * through a CountdownCallback whose final action sets initialized and calls successCallback.
 */
namespace WelriTra {
	using System;
	using UnityEngine;
	using WelriTra.Data;

	public class Login {
		#region Data members
		public static bool initialized = false;
		#endregion

		#region Login

		public static void AutoLogin(Action successCallback, Action<string> failureCallback) { 
			string name = ServerConnection.EmailOrUsername;
			string pass = ServerConnection.Password;
			// The credentials are read again inside the callback rather than reused from above, so
			// whatever ServerConnection holds after lazy creation is what Log receives.
			CreateLazyIfNeeded(name, pass, () => {
				name = ServerConnection.EmailOrUsername;
				pass = ServerConnection.Password;
				Log(name, pass, successCallback, failureCallback);
			}, failureCallback);
		}

		// Idempotent and safe usable login function
		public static void Log(string name, string pass, Action successCallback, Action<string> failureCallback) {
			ServerConnection.EmailOrUsername = name;
			ServerConnection.Password = pass;
			ServerConnection.Logout();

			ServerConnection.RefreshPlayerInfo((playerInfoError) => {
				if (playerInfoError != null) {
					failureCallback(playerInfoError);
				} else {
					// Each of the three tasks ends with Signal, or on error reports through
					// failureCallback and then calls Cancel; the action passed to Execute is the
					// success path.
					CountdownCallback countdown = new CountdownCallback();

					countdown.Add(() => {
						// The card update has no error branch, so this task always signals.
						ServerConnection.UpdateGameCards(() => {
							countdown.Signal();
						});
					});

					countdown.Add(() => {
						ServerConnection.RefreshMap((mapError) => {
							if (mapError != null) {
								failureCallback(mapError);
								countdown.Cancel();
							} else {
								countdown.Signal();
							}
						});
					});

					countdown.Add(() => {
						ServerConnection.RefreshPlayerCollection((collectionError) => {
							if (collectionError != null) {
								failureCallback(collectionError);
								countdown.Cancel();
							} else {
								countdown.Signal();
							}
						});
					});

					countdown.Execute(() => {
						// initialized is set only here, so it stays false after any failure in
						// this method.
						initialized = true;
						successCallback();
					});
				}
			});
		}
		#endregion

		#region Private functions
		private static void CreateLazyIfNeeded(string email, string pass, Action successCallback, Action<string> failureCallback) {
			// only create a lazy if we don't have anything in memory, and nothing was saved to disk
			if (String.IsNullOrEmpty(email) && String.IsNullOrEmpty(pass)) {
				Debug.Log("Creating a lazy player because no existing credential found");
				ServerConnection.CreateLazy((createLazyError) => {
					if (createLazyError != null) {
						failureCallback(createLazyError);
					} else {
						successCallback();
					}
				});
			} else {
				// Any stored credential, even just one of the two, skips lazy creation.
				successCallback();
			}
		}
		#endregion
	}
}
