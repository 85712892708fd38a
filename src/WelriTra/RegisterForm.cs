/*
 * Checks a registration form every frame, switching the field error labels and the Button on this
 * GameObject, which submits the form when clicked. Register sends the trimmed username and email
 * with the password as typed. On success it fires OnRegisterSucceded, restarts any TutorialManager
 * found and loads the Main scene. On failure it hides the loading panel and shows the server's
 * message.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelriTra
{
	[RequireComponent(typeof(Button))]
	public class RegisterForm : MonoBehaviour
	{
		[SerializeField]
		private InputField _username;
		[SerializeField]
		private InputField _email;
		[SerializeField]
		private InputField _password;
		[SerializeField]
		private InputField _confirmPassword;

		[SerializeField]
		private Text _usernameError;
		[SerializeField]
		private Text _emailError;
		[SerializeField]
		private Text _passwordError;
		[SerializeField]
		private Text _passwordMismach;

		[SerializeField]
		private RectTransform _loadingPanel;
		[SerializeField]
		private RectTransform _errorPanel;
		[SerializeField]
		private Text _errorMessage;

		public UnityEvent OnRegisterSucceded = new UnityEvent();

		private Button _button;

		public string Username
		{
			// Username and email are trimmed; Password keeps surrounding spaces as typed.
			get { return _username.text.Trim(); }
		}

		public string Email
		{
			get { return _email.text.Trim(); }
		}

		public string Password
		{
			get { return _password.text; }
		}

		public bool HasValidUsername
		{
			// At least 4 characters after trimming, so " abc " fails.
			get { return !string.IsNullOrEmpty(Username) && Username.Length >= 4; }
		}

		public bool HasValidEmail
		{
			get 
			{ 
				bool valid = !string.IsNullOrEmpty(Email) && Email.Length >= 5;
				
				if (valid)
				{
					valid = false; 

					int indAt = Email.LastIndexOf('@');
					int indDot = Email.LastIndexOf('.');

					if (indAt > 0 && indAt != Email.Length - 1 &&
					    indDot > 0 && indDot != Email.Length - 1 &&
					    indAt + 1 < indDot)
					{
						valid = Email.Count(c => c == '@') == 1;
					}
				} 

				return valid;
			}
		}

		public bool HasValidPassword
		{
			// At least 6 characters, counted untrimmed, so spaces count.
			get { return !string.IsNullOrEmpty(Password) && Password.Length >= 6; }
		}

		public bool HasValidVerifyPassword
		{
			// A plain comparison, so two empty fields count as matching.
			get { return Password == _confirmPassword.text; }
		}

		public bool HasValidCredentials
		{
			get { return HasValidUsername && HasValidEmail && HasValidPassword && HasValidVerifyPassword; }
		}

		public void Register()
		{
			// Invalid input does nothing here; Update also makes the button non-interactable in
			// that case.
			if (HasValidCredentials)
			{
				// Show loading animation.
				_loadingPanel.gameObject.SetActive(true);

				// Values are read once, before the request starts.
				string username = this.Username;
				string email = this.Email;
				string password = this.Password;

				ServerConnection.RegisterAccount(username, email, password, (errMsg) =>
						{
							if (string.IsNullOrEmpty(errMsg))
							{
								// Success, continue to menu
								if (OnRegisterSucceded != null)
								{
									OnRegisterSucceded.Invoke();
								}

								if (FindObjectOfType<Tutorial.TutorialManager>() != null)
								{
									FindObjectOfType<Tutorial.TutorialManager>().RestartTutorialManagerForCurrentPlayerInfo();
								}

								// The scene loads after the success event and the tutorial
								// restart.
								Loading.LoadScene("Main");
							}
							else
							{
								// Fail, show error message.
								_loadingPanel.gameObject.SetActive(false);

								_errorPanel.gameObject.SetActive(true);
								// The loading panel is hidden first so the error panel is not
								// covered.
								_errorMessage.text = "Registration Error!\n\n" + errMsg;
							}
					});
			}
		}

		private void Start()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(Register);

			_loadingPanel.gameObject.SetActive(false);
			_errorPanel.gameObject.SetActive(false);
		}

		private void Update()
		{
			// Recomputed every frame, so labels and button track each keystroke.
			_button.interactable = HasValidCredentials;

			_usernameError.enabled = !HasValidUsername;
			_emailError.enabled = !HasValidEmail;
			_passwordError.enabled = !HasValidPassword;
			_passwordMismach.enabled = !HasValidVerifyPassword;
		}
	}
}
