/*
 * Connection-error popup whose button retries instead of closing. The first Close checks internet
 * reachability and then tests the game server in a coroutine. A pass switches the button to OK,
 * resends the queued requests and lets the next Close really close. A failure shows the reason and
 * allows another retry. Presses during a test are ignored.
 */
using WelriTra.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class PopupConnexionIssue : Popup, IShowEvent
    {
        private bool _okToClose;
        private bool _testOngoing;

        [SerializeField] private Text _message;
        [SerializeField] private Text _buttonRetry;

        public string Message
        {
            get { return _message.text; }
            set { _message.text = value; }
        }

        /// <summary>
        /// Three cases: no test has passed and none is running, so a test starts; a test has
        /// passed, so the popup closes; a test is running, so nothing happens.
        /// </summary>
        public override void Close()
        {
            if (!_okToClose && !_testOngoing)
            {
                _testOngoing = true;
                Message = Localisation.GetFormattedText("popup_retryingConnection");
                TestInternetConnexion();
            }
            else if (_okToClose && !_testOngoing)
            {
                base.Close();
            }
        }

        private void TestInternetConnexion()
        {
            // Reachability is read at once and passed to the same handler that a deferred check
            // would use.
            CheckInternetSuccess(ConnectionWatcher.IsInternetReachable);
        }

        private void CheckInternetSuccess(bool success)
        {
            if (!success)
            {
                Message = Localisation.GetFormattedText("error_check_internet_connexion");
                _testOngoing = false;
            }
            else
            {
                TestWelritraConnexion();
            }
        }

        private void TestWelritraConnexion()
        {
            // Runs on this popup, so the result arrives through CheckWelritraSuccess after the
            // server answers.
            StartCoroutine(ConnectionWatcher.TestWelritraServer(success => CheckWelritraSuccess(success)));
        }

        private void CheckWelritraSuccess(bool success)
        {
            if (!success)
            {
                Message = Localisation.GetFormattedText("popup_serverDown");
                _testOngoing = false;
            }
            else
            {
                Message = Localisation.GetFormattedText("popup_success");
                _buttonRetry.text = Localisation.GetFormattedText("std_ok");
                _okToClose = true;
                _testOngoing = false;
                ServerConnection.ResendRequests();
            }
        }

        private void ReloadMainScene()
        {
            LoadtimeDiagnostic.WillLoadScene();
            Loading.LoadScene("Main");
        }

        void IShowEvent.Show()
        {
            // Any tutorial overlay is cleared so it does not sit over the error popup.
            if (FindObjectOfType<TutorialPlayer>() != null)
            {
                FindObjectOfType<TutorialPlayer>().Clear(true);
            }
        }
    }
}
