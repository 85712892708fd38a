/*
 * Scene component holding a serialized reference to an EvolutionScreen.
 */
using UnityEngine;


namespace WelriTra{
	public class EvolutionScreenInjector : MonoBehaviour {

		[SerializeField]
		private EvolutionScreen _screen;

		void Awake() {
			
		}
	}
}
