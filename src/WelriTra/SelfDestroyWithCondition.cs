/*
 * In Start, if the chosen condition holds (NoLogin, meaning not logged in), this destroys the
 * listed behaviours after _destroyDelay seconds, or the whole GameObject when the list is null or
 * empty. The None condition does nothing.
 */
using UnityEngine;

namespace WelriTra {
	public class SelfDestroyWithCondition : MonoBehaviour
	{
		[SerializeField] private Condition _condition;
		[SerializeField] private float _destroyDelay;
		[SerializeField] private Behaviour[] _onlyTheseBehaviours;

		private enum Condition
		{
			None,
			NoLogin,
		}

		void Start()
		{
			if( _condition != Condition.None ) {

				bool shouldDestroy = false;
				switch( _condition ) {
					// The condition is checked once in Start, so logging in later does not cancel
					// a scheduled destroy.
					case Condition.NoLogin: shouldDestroy = !ServerConnection.IsLoggedIn; break;
					default: Debug.LogError("Unexpected source: " + _condition ); break;
				}

				if( shouldDestroy ) {
					if( _onlyTheseBehaviours != null && _onlyTheseBehaviours.Length > 0 ) {
						foreach( var b in _onlyTheseBehaviours ) {
							GameObject.Destroy( b, _destroyDelay );
						}
					}
					else {
						GameObject.Destroy( gameObject, _destroyDelay );
					}
				}
			}
		}
	}
}
