/*
 * Each time it is enabled, chooses between the scout counter group and a no-opponent message,
 * based on server player info and the scout timer.
 */
using WelriTra;
using UnityEngine;

namespace WelriTra
{
    public class PvpEmptySlotDisplay : MonoBehaviour
    {
        [SerializeField]
        private GameObject _scoutCouterGroup;
        [SerializeField]
        private GameObject _noOpponentAvaliable;

        private void OnEnable()
        {
            var playerHasNoScouts = ServerConnection.PlayerInfo.Scouts == 0;

            var timeToAddScout = !(ServerConnection.ScoutWatcher.GetSecondsLeft() > 0);

            // The message shows only when the player has a nonzero scout count and the scout timer
            // has no seconds left; every other case shows the counter.
            var showNoOpponentAvaliable = !playerHasNoScouts && timeToAddScout;

            _scoutCouterGroup.SetActive(!showNoOpponentAvaliable);
            _noOpponentAvaliable.SetActive(showNoOpponentAvaliable);
        }
    }
}
