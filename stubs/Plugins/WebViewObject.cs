// Plain stand-in for the unity-webview plug-in: a web view is a renderer, which can't be had here. It
// keeps the address it was asked to load, its margins and its visibility, and logs the loads.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	bool _visible;

	public string Url { get; private set; }
	public int[] Margins { get; private set; }

	public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> ld = null, bool enableWKWebView = false)
	{
	}

	public void LoadURL(string url)
	{
		Url = url;
		Debug.Log("WebViewObject.LoadURL: " + url);
	}

	public void SetMargins(int left, int top, int right, int bottom)
	{
		Margins = new[] { left, top, right, bottom };
	}

	public void SetVisibility(bool v)
	{
		_visible = v;
	}

	public bool GetVisibility()
	{
		return _visible;
	}
}
