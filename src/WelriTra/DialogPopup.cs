/*
 * A popup with a title, a message and OK and Cancel buttons that reports the user's choice through
 * Callback. Closing the popup also reports Cancel. While the popup is shown, any tutorial player
 * in the scene is cleared, and it is restored when the popup hides.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace WelriTra
{
	public class DialogPopup : Popup, IShowEvent, IHideEvent
	{
		public enum Response
		{
			Ok,
			Cancel,
		}

		[SerializeField] private Text _popupTitle;
		[SerializeField] private Text _message;
		[SerializeField] private Button _okButton;
		[SerializeField] private Button _cancelButton;

		public string Title
		{
			get
			{
				return _popupTitle != null ? _popupTitle.text : string.Empty;
			}
			set
			{
				if( _popupTitle != null )
					_popupTitle.text = value;
			}
		}

		public string Message
		{
			get
			{
				return _message != null ? _message.text : string.Empty;
			}
			set
			{
				if( _message != null )
					_message.text = value;
			}
		}

		public string CancelText
		{
			set
			{
				SetButtonText( _cancelButton, value );
			}
		}

		public string OkText
		{
			set
			{
				SetButtonText( _okButton, value );
			}
		}

		public System.Action< Response > Callback{ get; set; }

		/// <summary>
		/// Closing without pressing a button counts as Cancel.
		/// </summary>
		protected override void OnClose()
		{
			base.OnClose();
			if( Callback != null )
			{
				Callback( Response.Cancel );
			}
		}

		void Start()
		{
			// Button listeners are wired only if Callback is set before Start runs; each one
			// re-checks Callback at click time because it may have been cleared since.
			if( Callback != null )
			{
				_cancelButton.onClick.AddListener( delegate
					{
						if( Callback != null )
						{
							Callback( Response.Cancel );
						}
					} );

				_okButton.onClick.AddListener( delegate
					{
						if( Callback != null )
						{
							Callback( Response.Ok );
						}
					} );
			}
		}

		void IShowEvent.Show()
		{

			if (FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>() != null)
			{
				FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>().Clear(true);
			}
		}

		void IHideEvent.Hide()
		{
			if (FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>() != null)
			{
				FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>().ShowAsLastState();
			}
		}

		private void SetButtonText( Button button, string text )
		{
			if( button == null ) return;

			// Writes to the first Text found on the button or its children; a button without one
			// is left unchanged.
			var buttonText = button.GetComponentInChildren<UnityEngine.UI.Text>();
			if( buttonText != null )
			{
				buttonText.text = text;
			}
		}
	}
}
