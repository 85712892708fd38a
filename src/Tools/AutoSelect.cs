/*
 * Makes its game object the current UI selection every time it is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tools
{
	public class AutoSelect : MonoBehaviour
	{
		void OnEnable()
		{
			EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}
}
