/*
 * Drives a login button from two input fields. Every frame, Update enables the button only while
 * the trimmed email or username and the password pass length checks. Login, called from the button
 * or the Return key, shows a loading panel and hands the credentials to WelriTra.Login.Log. On
 * success it raises OnLoginSucceded, restarts any tutorial manager and loads the "Main" scene. On
 * failure it swaps the loading panel for an error panel with a message.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelriTra
{
    [RequireComponent(typeof(UnityEngine.UI.Button))]
    public class LoginForm : MonoBehaviour
    {
        [SerializeField]
        private InputField _email;
        [SerializeField]
        private InputField _password;
        [SerializeField]
        private RectTransform _lazyAccountWarning;
        [SerializeField]
        private RectTransform _loadingPanel;
        [SerializeField]
        private RectTransform _errorPanel;
        [SerializeField]
        private Text _errorMessage;

        private UnityEngine.UI.Button _button;

        /// <summary>
        /// Listeners run inside the success callback, before the tutorial restart and the scene
        /// load.
        /// </summary>
        public UnityEvent OnLoginSucceded = new UnityEvent();

        public string EmailOrUsername
        {
            get
            {
                return _email.text.Trim();
            }
        }

        public string Password
        {
            get
            {
                return _password.text;
            }
        }

        public bool HasValidCredentials
        {
            get
            {
                // The username is trimmed and needs at least 4 characters; the password is not
                // trimmed and needs at least 6. For example, "  bob " trims to "bob" (3
                // characters) and fails.
                return
                    !string.IsNullOrEmpty(EmailOrUsername) &&
                    EmailOrUsername.Length >= 4 &&
                    !string.IsNullOrEmpty(Password) &&
                    Password.Length >= 6;
            }
        }

        public void Login()
        {
            // The check is repeated here because the Return key reaches Login even while the
            // button is not interactable.
            if (HasValidCredentials)
            {
                _loadingPanel.gameObject.SetActive(true);
                // The first callback is the success path and the second receives the error text.
                WelriTra.Login.Log(
                    EmailOrUsername,
                    Password,
                    () =>
                    {
                        if (OnLoginSucceded != null)
                        {
                            OnLoginSucceded.Invoke();
                        }
                        if (FindObjectOfType<Tutorial.TutorialManager>() != null)
                        {
                            // call after OnLoginSucceeded because the callback need player informations
                            FindObjectOfType<Tutorial.TutorialManager>().RestartTutorialManagerForCurrentPlayerInfo();
                        }
                        Loading.LoadScene("Main");
                    },
                    errorMessage =>
                    {
                        Debug.LogError("LOGIN ERROR");
                        _loadingPanel.gameObject.SetActive(false);
                        _errorPanel.gameObject.SetActive(true);
                        Debug.LogWarning("Login Error!\n\n" + errorMessage);
                        // Only these two exact server messages get the localized
                        // invalid-credentials text; any other error is shown raw after a "Login
                        // Error!" prefix.
                        if (errorMessage == "Invalid username" || errorMessage == "Invalid credentials")
                        {
                            _errorMessage.text = Localisation.GetFormattedText("login_invalid_credentials");
                        }
                        else
                        {
                            _errorMessage.text = "Login Error!\n\n" + errorMessage;
                        }
                    }
                );
            }
        }

        private void Start()
        {
            _button = GetComponent<UnityEngine.UI.Button>();
            // The listener is registered in code, so the button needs no inspector binding to
            // Login.
            _button.onClick.AddListener(Login);
            // The warning is shown only for lazy accounts.
            _lazyAccountWarning.gameObject.SetActive(ServerConnection.IsLazyAccount);
            _loadingPanel.gameObject.SetActive(false);
            _errorPanel.gameObject.SetActive(false);
        }

        void Update()
        {
            _button.interactable = HasValidCredentials;

            if (Input.GetKeyDown(KeyCode.Return))
            {
                Login();
            }
        }
    }
}
