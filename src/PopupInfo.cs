/*
 * Shows a text message in a scrollable popup with an optional close button, and runs a
 * caller-supplied action after the base popup's close handling.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PopupInfo : Popup 
{	
	[SerializeField]
	private Text _message;
	
	[SerializeField]
	private Button _button;

	[SerializeField]
	private ScrollRect _scrollRect;

	private Action _callback;
	
	public string Message
	{
		get {return _message.text;}
		set {_message.text = value;}
	}
	
	public bool ShowCloseButton
	{
		get {return _button.IsActive();}
		set {_button.gameObject.SetActive(value);}
	}

	public System.Action Callback
	{
		get { return _callback; }
		set { _callback = value; }
	}

	#region public methods

	public void ScrollBackToTop()
	{
		if(_scrollRect != null)
		{
			// In a Unity ScrollRect, a vertical normalized position of 1 is the top and 0 is the
			// bottom.
			_scrollRect.verticalNormalizedPosition = 1;
		}
	}

	#endregion

	#region inherited methods

	protected override void OnClose()
	{
		base.OnClose();
		
		// Runs only when a callback was assigned, and only after base.OnClose has finished.
		if(_callback != null)
		{
			_callback();
		}
	}
	#endregion
}
