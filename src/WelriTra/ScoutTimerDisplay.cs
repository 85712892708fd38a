/*
 * Shows the time until the next scout gain as HH:MM:SS. It is recomputed every frame but rewritten
 * only when the whole-second count changes; on reaching zero it shows a placeholder and fires
 * _onTimerFinished once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelriTra {
	public class ScoutTimerDisplay : MonoBehaviour
	{
		[SerializeField] Text _text;
		[SerializeField] public UnityEvent _onTimerFinished;

		/// <summary>
		/// Computed values are never below 0, so -1 makes the first Refresh always write.
		/// </summary>
		int _lastSecondLeft = -1;

		void Update() {
			Refresh();
		}

		void Refresh() {
			if( this == null )
				return;

			var secondsLeft = GetSecondsLeft();
			if( secondsLeft != _lastSecondLeft ) {
				_lastSecondLeft = secondsLeft;

				if( secondsLeft > 0 ) {
					// Example: 3725 seconds left gives 01:02:05.
					_text.text = Localisation.Number(
						(secondsLeft / 3600).ToString("D2") + ":" +
						(secondsLeft / 60 % 60).ToString("D2") + ":" +
						(secondsLeft % 60).ToString("D2") );
				} else {
					_text.text = "--:--";
					_onTimerFinished.Invoke();
				}
			}
		}

		int GetSecondsLeft() {
			if( ServerConnection.PlayerInfo != null ) {
				var nextScoutTimeSn = ServerConnection.PlayerInfo.ScoutsNextGain;
				// ScoutsNextGain is compared as seconds since the player's CreationTime, and the
				// difference is clamped at 0.
				var currentTimeSn = (int)( DateTime.UtcNow - ServerConnection.PlayerInfo.CreationTime ).TotalSeconds;
				return Mathf.Max( 0, nextScoutTimeSn - currentTimeSn );
			}
			return 0;
		}
	}
}
