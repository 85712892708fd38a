/*
 * Raises onRefill once the server's countdown to the next scout gain, counted from when the player
 * info was received, has run out. UpdateValues must be called with that receive time each time
 * player info arrives; it cancels any pending wait and starts a new one on the given
 * MonoBehaviour. The wait fires the event only once, and fires nothing when no time is left.
 */
using System;
using System.Collections;
using UnityEngine;

namespace WelriTra
{
	public class AutoRefillResourceWatcher
	{
		public event Action onRefill;

		private MonoBehaviour _coroutineComponent;
        private DateTime _playerInfoCreationTime;
        private IEnumerator _routine;

        public AutoRefillResourceWatcher(MonoBehaviour coroutineComponent)
        {
	        _coroutineComponent = coroutineComponent;
        }

        public void UpdateValues(DateTime playerInfoCreationTime)
        {
            _playerInfoCreationTime = playerInfoCreationTime;

            if (_routine != null)
            {
                _coroutineComponent.StopCoroutine(_routine);
            }
            // The remaining seconds are worked out when the coroutine first runs, and
            // StartCoroutine runs it at once, so the wait length uses the time of this call.
            _routine = this.WaitForRefresh(OnRefresh);
            _coroutineComponent.StartCoroutine(_routine);
        }

        private void OnRefresh()
        {
            if (onRefill != null)
            {
                onRefill();
            }
        }

        private IEnumerator WaitForRefresh(Action refresh)
        {
            int secsLeft = this.GetSecondsLeft();
            // Zero seconds left ends the routine at once without raising onRefill.
            if (secsLeft > 0)
            {
                yield return new WaitForSecondsRealtime(secsLeft);
                if (refresh != null)
                {
                    refresh();
                }
            }
        }

        /// <summary>
        /// Example: ScoutsNextGain 300 and player info received 120 seconds ago gives 180; after
        /// 400 seconds the result is clamped to 0 rather than -100.
        /// </summary>
        public int GetSecondsLeft()
        {
            if (ServerConnection.PlayerInfo == null)
            {
	            return 0;
            }
                
            int secondsUntilGain = ServerConnection.PlayerInfo.ScoutsNextGain;
            int secondsSincePlayerInfoUpdate = (int) (DateTime.UtcNow - _playerInfoCreationTime).TotalSeconds;
            return Mathf.Max(0, secondsUntilGain - secondsSincePlayerInfoUpdate);
        }
	}
}
