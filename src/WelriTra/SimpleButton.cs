/*
 * Raises OnClick when Unity reports a mouse press on this object's collider.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WelriTra
{
	public class SimpleButton : MonoBehaviour
	{
		public UnityEvent OnClick = new UnityEvent ();

		void OnMouseDown()
		{
			if (OnClick != null)
			{
				OnClick.Invoke ();
			}
		}
	}
}
