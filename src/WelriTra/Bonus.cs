using UnityEngine;

namespace WelriTra
{
	/// <summary>
	/// A bonus left on the play area; player projectiles pass through its trigger collider.
	/// </summary>
	public class Bonus : MonoBehaviour
	{
		/// <summary>
		/// Keeps the bonus from colliding with the given collider, such as the card it drops from.
		/// </summary>
		public void IgnoreCollider(Collider2D other)
		{
			if (other == null)
				return;

			foreach (var collider in GetComponentsInChildren<Collider2D>())
			{
				Physics2D.IgnoreCollision(collider, other, true);
			}
		}
	}
}
