// Plain stand-in for the Fyber ad service, which can't be had here. No ad is ever available unless a
// test's own call (SetAdAvailableForTests) says one is; showing it then reports it watched to the end.
using System;

namespace FyberPlugin
{
	public class AdResult
	{
		public string Message { get; set; }
	}
}

public class FyberService
{
	public static FyberService Instance { get; } = new FyberService();

	bool _adForTests;

	public int UserId { get; private set; }
	public bool AdAvailable { get; private set; }

	public void Init(int userId)
	{
		UserId = userId;
	}

	/// <summary>Asks for an ad; the callback runs when the request is answered.</summary>
	public void RequestAd(Action callback)
	{
		AdAvailable = _adForTests;
		if (callback != null)
			callback();
	}

	public void ShowRequestedAd(Action<FyberPlugin.AdResult> callback)
	{
		var result = new FyberPlugin.AdResult { Message = AdAvailable ? "CLOSE_FINISHED" : "ERROR" };
		AdAvailable = false;
		if (callback != null)
			callback(result);
	}

	/// <summary>For tests only: makes the next requests find an ad.</summary>
	public void SetAdAvailableForTests(bool available)
	{
		_adForTests = available;
	}
}
