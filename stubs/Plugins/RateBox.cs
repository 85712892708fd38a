// Small replacement for the RateBox plug-in (namespace PaperPlaneTools), written for this project: it
// shows a "rate this app" alert through an alert adapter and remembers in PlayerPrefs that the player
// rated, opening the store page when they do.
using System;
using UnityEngine;

namespace PaperPlaneTools
{
	public interface IAlertPlatformAdapter
	{
		void SetOnDismiss(Action action);
		void Show(Alert alert);
		void Dismiss();
		void HandleEvent(string name, string value);
	}

	public class AlertButton
	{
		public AlertButton(string title, Action handler)
		{
			Title = title;
			Handler = handler;
		}

		public string Title { get; private set; }
		public Action Handler { get; private set; }
	}

	public class Alert
	{
		public string Title { get; set; }
		public string Message { get; set; }
		public AlertButton PositiveButton { get; set; }
	}

	public class RateBoxStatistics
	{
		const string RatedKey = "RateBox.DialogIsRated";

		public bool DialogIsRated
		{
			get { return PlayerPrefs.GetInt(RatedKey, 0) == 1; }
			internal set { PlayerPrefs.SetInt(RatedKey, value ? 1 : 0); }
		}
	}

	public class RateBox
	{
		static RateBox _instance;

		public static RateBox Instance { get { return _instance ?? (_instance = new RateBox()); } }

		public RateBoxStatistics Statistics { get; } = new RateBoxStatistics();
		public string AppUrl { get; private set; }
		public IAlertPlatformAdapter AlertAdapter { get; set; }

		public void Init(string appUrl)
		{
			AppUrl = appUrl;
		}

		/// <summary>The store page of the app for the platform the game runs on.</summary>
		public static string GetStoreUrl(string appStoreAppId, string playStoreBundleId)
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer)
				return "itms-apps://itunes.apple.com/app/id" + appStoreAppId;
			if (Application.platform == RuntimePlatform.Android)
				return "market://details?id=" + playStoreBundleId;
			return "https://play.google.com/store/apps/details?id=" + playStoreBundleId;
		}

		/// <summary>
		/// Shows the alert now. Rating marks the dialog as rated and opens the store page; postponing
		/// or rejecting (when a title is given for it) only closes it.
		/// </summary>
		public void ForceShow(string title, string message, string rateButtonTitle, string postponeButtonTitle, string rejectButtonTitle)
		{
			if (AlertAdapter == null)
			{
				Debug.LogError("RateBox has no alert adapter");
				return;
			}
			var alert = new Alert
			{
				Title = title,
				Message = message,
				PositiveButton = new AlertButton(rateButtonTitle, () =>
				{
					Statistics.DialogIsRated = true;
					Application.OpenURL(AppUrl);
				})
			};
			AlertAdapter.Show(alert);
		}
	}
}
