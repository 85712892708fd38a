/*
 * Picks which panels the login screen shows from ServerConnection.IsLazyAccount. A lazy account
 * gets the register panel and the register button. Any other account gets the login panel.
 */
using UnityEngine;

namespace WelriTra
{
    public class LoginScreen : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _loginPanel;
        [SerializeField]
        private RectTransform _registerPanel;
        [SerializeField]
        private RectTransform _registerButton;

        private void Start()
        {
            bool isLazyAccount = ServerConnection.IsLazyAccount;
            _loginPanel.gameObject.SetActive(!isLazyAccount);
            _registerPanel.gameObject.SetActive(isLazyAccount);
            _registerButton.gameObject.SetActive(isLazyAccount);
        }
    }
}
