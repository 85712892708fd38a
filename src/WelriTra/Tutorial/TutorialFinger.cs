using System.Collections;
using UnityEngine;

namespace WelriTra.Tutorial {

	/// <summary>
	/// Simulates the player dragging on the cannon at the finger's touch position while the finger is down
	/// </summary>
	public class TutorialFinger : MonoBehaviour {
		[SerializeField] private Animator _animator;
		[SerializeField] private Transform _touchPos;


		/// <summary>
		/// Each call starts another drag loop, and OnUp stops all of them.
		/// </summary>
		private void OnDown() {
			StartCoroutine(SimulateInput());
		}

		public void OnUp() {
			StopAllCoroutines();
		}

		/// <summary>
		/// Drags the cannon every frame until stopped. Without a cannon it ends at once.
		/// </summary>
		private IEnumerator SimulateInput() {
			var cannon = FindObjectOfType<Cannon>();
			if(cannon != null) {
				while(true) {
					cannon.OnPointerDragged(_touchPos.position);
					yield return null;
				}
			}
		}
	}
}
