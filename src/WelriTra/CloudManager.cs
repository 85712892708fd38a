using UnityEngine;

namespace WelriTra
{
	/// <summary>
	/// The clouds that hide the locked part of the map.
	/// </summary>
	public class CloudManager : MonoBehaviour
	{
		/// <summary>
		/// Puts the bottom of the clouds at the given height of the map content.
		/// </summary>
		public void Configure(float startHeight)
		{
			Vector3 position = transform.localPosition;
			position.y = startHeight;
			transform.localPosition = position;
		}
	}
}
