// Plain stand-in for the Fyber ad service, which can't be had here. An ad is found whenever one is
// asked for, unless a test's own call (SetAdAvailableForTests) says there is none. Shown, the ad is a
// plain object over the game ("Ad", with its "Close Button"): the player watches it to its end, a few
// seconds later, or closes it.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FyberPlugin
{
	public class AdResult
	{
		public string Message { get; set; }
	}

	/// <summary>The ad on screen: it ends by itself, or when the player taps its close button.</summary>
	public class AdView : MonoBehaviour
	{
		Action<AdResult> _callback;
		float _end;

		public void Play(float length, Action<AdResult> callback)
		{
			_callback = callback;
			_end = Time.unscaledTime + length;
			var close = new GameObject("Close Button").AddComponent<RectTransform>();
			close.SetParent(transform, false);
			close.gameObject.AddComponent<Button>().onClick.AddListener(() => End("CLOSE_ABORTED"));
		}

		void Update()
		{
			if (Time.unscaledTime >= _end)
				End("CLOSE_FINISHED");
		}

		void End(string message)
		{
			if (_callback == null)
				return;
			var callback = _callback;
			_callback = null;
			Destroy(gameObject);
			callback(new AdResult { Message = message });
		}
	}
}

public class FyberService
{
	/// <summary>How long an ad lasts, in seconds.</summary>
	const float AdLength = 5f;

	public static FyberService Instance { get; } = new FyberService();

	bool _noAdForTests;

	public int UserId { get; private set; }
	public bool AdAvailable { get; private set; }

	public void Init(int userId)
	{
		UserId = userId;
	}

	/// <summary>Asks for an ad; the callback runs when the request is answered.</summary>
	public void RequestAd(Action callback)
	{
		AdAvailable = !_noAdForTests;
		if (callback != null)
			callback();
	}

	public void ShowRequestedAd(Action<FyberPlugin.AdResult> callback)
	{
		if (!AdAvailable)
		{
			callback(new FyberPlugin.AdResult { Message = "ERROR" });
			return;
		}
		AdAvailable = false;
		new GameObject("Ad").AddComponent<RectTransform>().gameObject.AddComponent<FyberPlugin.AdView>().Play(AdLength, callback);
	}

	/// <summary>For tests only: whether the next requests find an ad.</summary>
	public void SetAdAvailableForTests(bool available)
	{
		_noAdForTests = !available;
	}
}
