/*
 * Replays a recorded game. Replay stores the data statically and starts the level; the Replayer in
 * the new scene then takes the stroke angles and fires one shot per turn.
 */
using WelriTra.Data;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelriTra;

namespace WelriTra {
	
	public class Replayer : MonoBehaviour {

		private static Replay _replayData;
		protected IEnumerator _enumerator;

		public static void Replay (Replay replay) {
			if (replay == null) {
				PopupMessageManager.ShowPopupMessage (Localisation.GetFormattedText("popup_noReplay"));
				return;
			}
			// Static so the data survives the scene load until Start picks it up.
			_replayData = replay;
			Game.PlayLevel (MapUtility.GetLevelFromId(replay.levelId), -1);
		}

		// Use this for initialization
		void Start () {
			if (_replayData != null) {
				_enumerator = _replayData.StrokesAngles.GetEnumerator ();
				// Cleared so that later scenes start without replaying.
				_replayData = null;
				Game game = FindObjectOfType<Game> ();
				game.NewTurn.AddListener (PlayNextStroke);
			}
		}
		
		
		public void PlayNextStroke() {
			// Each shot fires 0.1 seconds after the turn event. When the angles run out, only a
			// warning is logged.
			this.ExecuteAfterDelay (() => {
				if (_enumerator.MoveNext ()) {
					// Current is an object, so the unboxing cast succeeds only if each stored
					// value is a boxed float.
					float angle = (float)_enumerator.Current;
					Debug.Log ("Replayer: playing stroke: " + angle);
					FindObjectOfType<Cannon> ().Shoot (angle);
				} else {
					Debug.LogWarning ("Replayer: No more strokes to play");
				}
			}, 0.1f);
		}
	}
}
