using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace WelriTra
{
	public class LinkWalletController : MonoBehaviour
	{	
		const string urlscheme = "spellsofgenesis";

		Popup _currentPopup;
		bool _hasLeftApp;

		public enum App
		{
			IndisquareWallet,
			BookOfOrbs
		};


		Action _onAppUnpause;


		static LinkWalletController _instance;

		public static LinkWalletController Instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject instanceGo = new GameObject("LinkWalletController");
					DontDestroyOnLoad(instanceGo);
					_instance = instanceGo.AddComponent<LinkWalletController>();
				}
				return _instance;
			}
		}

		string _popupTitle
		{
			get { return Localisation.GetFormattedText("link_wallet_popup_title"); }
		}

		#region api

		public void AskLink()
		{
			ClearCurrentPopup();
			PopupDisplayer.Instance.DisplayNewPopup<LinkWalletMenuPopup>(PopupDisplayer.Instance.LinkWalletMenuPopup);
		}

		public void LinkToApp(App app)
		{
			ClearCurrentPopup();

			string msg = Localisation.GetFormattedText("link_wallet_connecting_to_server_message");
			_currentPopup = PopupMessageManager.ShowPopupMessage(msg);

			ServerConnection.GetWalletMessage(messageToSign =>
			{
				TryOpenApp(app,messageToSign, ()=> ProposeInstall(app), ()=> OnAppResponse(app));
			}, error =>
			{
				ClearCurrentPopup();
				string losingMsg = Localisation.GetFormattedText("link_wallet_link_error");
				_currentPopup = PopupMessageManager.NewInfoPopup(losingMsg + "\n" + error, false);
			});
		}

		#endregion


		#region NOT wallet anymore

		void ProposeInstall(App app)
		{
			ClearCurrentPopup();
			if (Application.platform == RuntimePlatform.IPhonePlayer && app == App.BookOfOrbs)
			{
				string msg = Localisation.GetFormattedText("link_wallet_no_boo_ios");
				PopupMessageManager.ShowPopupMessage(msg, true, ()=> AskLink());
			}
			else
			{
				string msg = Localisation.GetFormattedText(app == App.BookOfOrbs ? "book_of_orbs_ask_download_message" : "indiesquare_ask_download_message");
				PopupDisplayer.Instance.NewDialogPopup(msg, _popupTitle, Localisation.No, Localisation.Yes,
					() => Abort("ProposeInstall"),
					() => OpenDownloadLink(app));
			}
		}

		void FailConnectToApp(App app)
		{
			ClearCurrentPopup ();

			string msg = Localisation.GetFormattedText(app == App.BookOfOrbs ? "book_of_orbs_failed_retreive_wallet_message" : "indiesquare_failed_retreive_wallet_message");

			_currentPopup = PopupDisplayer.Instance.NewDialogPopup(msg, _popupTitle, Localisation.Cancel, Localisation.Retry,
				                () => Abort("FailedConntect"),
				                () => LinkToApp(app));

		}

		void Abort(string method)
		{
			Debug.Log("Aborting from " + method);
		}

		void TryOpenApp(App app, string messageToSign, Action failCallback, Action successCallback)
		{
			ClearCurrentPopup();

			string msg = Localisation.GetFormattedText(app == App.BookOfOrbs ? "book_of_orbs_wait_connecting_message" : "indiesquare_wait_connecting_message");
			_currentPopup = PopupMessageManager.ShowPopupMessage(msg);

			_onAppUnpause = successCallback;
			CallUrlScheme(app == App.BookOfOrbs ? "orbbook" : "indiewallet", app == App.BookOfOrbs ? "inc.indiesquare.orbbook" : "inc.lireneosoft.counterparty", messageToSign, () => { _onAppUnpause = null; failCallback(); });
		}

		public void CallUrlScheme(string appScheme, string appID, string message, Action failCallback)
		{
			Debug.LogFormat("Call url scheme with params {0}; {1}; {2};", appScheme, appID, message);

			bool failed = false;
#if UNITY_ANDROID
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			Debug.LogWarning(jc);
			AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
			Debug.LogWarning(jo);
			AndroidJavaObject packageManager = jo.Call<AndroidJavaObject>("getPackageManager");
			Debug.LogWarning("Package man: " + jo ?? "null");

			AndroidJavaObject intent = null;
			try
			{
				intent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", appID);
				Debug.LogWarning("Intent");
				Debug.LogWarning(intent);
				intent.Call<AndroidJavaObject> ("putExtra", "source", "x-callback-url/getaddress?x-success=spellsofgenesis&msg=" + message);
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
				failed = true;
			}

			if (failed)
			{
				Debug.Log("app not found");
				failCallback();
			}
			else
			{
				jo.Call("startActivity", intent);
			}

			jc.Dispose();
			jo.Dispose();
			packageManager.Dispose();
			if (intent != null)
				intent.Dispose();
#endif
		}

		IEnumerator WaitForLeaveApp(Action failCallback)
		{
			_hasLeftApp = false;
			yield return new WaitForSeconds(1f);
			if (!_hasLeftApp)
			{
				failCallback();
			}
		}

		void OpenDownloadLink(App app)
		{
			Application.OpenURL(app == App.BookOfOrbs ? "market://details?id=inc.indiesquare.orbbook" : "market://details?id=inc.lireneosoft.counterparty");
			AskLink();
		}

		public void OnAppResponse(App app)
		{
			string url = CheckUrlScheme();
			if (url == null || url == string.Empty)
			{
				FailConnectToApp(app);
				return;
			}

			ParsedResponse response = ParseResponse(url);
			if (response == null)
			{
				FailConnectToApp(app);
				return;
			}
			if (response.Address == null || response.Signature == null)
			{
				Debug.LogError("Invalid response from wallet app");
				FailConnectToApp(app);
				return;
			}

			ProcessAppResponse(response);
		}

		public string CheckUrlScheme()
		{
			String url = null;
#if UNITY_ANDROID && !UNITY_EDITOR
			url = CustomUrlSchemeAndroid.GetLaunchedUrlQuery(true);
#endif
			Debug.Log("url is " + url);
			return url;
		} // end CheckUrlScheme

		void ProcessAppResponse(ParsedResponse response)
		{
			ServerConnection.LinkWallet(response.Address, response.Signature, OnLinkSuccess, OnLinkFailure);
		}

		void OnLinkSuccess()
		{
			ClearCurrentPopup();
			string msg = Localisation.GetFormattedText("link_wallet_link_success");
			_currentPopup = PopupMessageManager.NewInfoPopup(msg);
			_currentPopup.OnCloseCallback.AddListener(() =>
			{
				ServerConnection.Logout();
				Loading.LoadScene("Start");
			});
		}
		void OnLinkFailure(string error)
		{
			ClearCurrentPopup();
			string msg = Localisation.GetFormattedText("link_wallet_link_error");
			_currentPopup = PopupMessageManager.NewInfoPopup(msg + "\n" + error);
		}

		ParsedResponse ParseResponse(string url)
		{
			string address = null;
			string signature = null;
			// msg arg not needed
			if (url != null)
			{
				url = url.Replace(urlscheme + "://",string.Empty);
				url = url.Replace("sendaddress?", string.Empty);
				url = url.Replace("address=", string.Empty);
				url = url.Replace("&msg=", "PARSE");
				url = url.Replace("&sig=", "PARSE");
				string[] args = url.Split(new string[] {"PARSE"}, StringSplitOptions.None);
				if (args.Length > 0)
				{
					address = args[0];
				}

				if (args.Length > 2)
				{
					signature = args[2];
				}
			}

			if (address != null && signature != null)
			{
				return new ParsedResponse(address, signature);
			}
			return null;
		}

		class ParsedResponse
		{
			public ParsedResponse(string address, string signature)
			{
				Address = address;
				Signature = signature;
			}

			public string Address { get; private set; }
			public string Signature { get; private set; }
		}

		#endregion

		#region misc

		void ClearCurrentPopup()
		{
			if (_currentPopup != null && !_currentPopup.closed)
			{
				Debug.Log("closing popup " + _currentPopup.name);
				_currentPopup.Close();
			}
			_currentPopup = null;
		}

		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				_hasLeftApp = true;
			}
			if (!pauseStatus)
			{
				Debug.Log("On app unpause");
				if (_onAppUnpause != null)
				{
					Debug.Log("On app unpause call " + _onAppUnpause.Method.Name);
					_onAppUnpause();
				}
				_onAppUnpause = null;
			}
		}

		#endregion
	}
}
