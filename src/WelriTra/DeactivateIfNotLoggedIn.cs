/*
 * Disables its GameObject at start when no server login is active.
 */
using UnityEngine;

namespace WelriTra
{
	public class DeactivateIfNotLoggedIn : MonoBehaviour
	{

		// Use this for initialization
		void Start()
		{
			if (!ServerConnection.IsLoggedIn)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
