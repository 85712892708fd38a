/*
 * Destroys its game object lifeSpan seconds after Start; the default is three seconds.
 */
using UnityEngine;

namespace Tools
{
	public class SelfDestroy : MonoBehaviour
	{
		public float lifeSpan = 3.0f;
		void Start()
		{
			Destroy(gameObject, lifeSpan);
		}
	}
}
