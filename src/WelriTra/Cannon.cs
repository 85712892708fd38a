using System;
using UnityEngine;
using UnityEngine.Events;

namespace WelriTra
{
	/// <summary>
	/// The player's cannon: the pointer dragged on the play area aims it, and a shot throws the
	/// active character's projectile at the given angle (degrees, counterclockwise from +x).
	/// </summary>
	public class Cannon : MonoBehaviour
	{
		[Serializable]
		public class ProjectileShotEvent : UnityEvent<Projectile, float> { }

		/// <summary>
		/// Raised after each shot with the projectile and the angle it was shot at.
		/// </summary>
		public ProjectileShotEvent ProjectileShot = new ProjectileShotEvent();

		private float _angle = 90f;

		/// <summary>
		/// Aims at the pointer's world position, within the cannon's angle span around straight up.
		/// </summary>
		public void OnPointerDragged(Vector2 worldPosition)
		{
			Vector2 direction = worldPosition - (Vector2)transform.position;
			if (direction.sqrMagnitude > 0f)
			{
				float halfSpan = GameSettings.GameConstants.CannonAngleSpan / 2f;
				_angle = Mathf.Clamp(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg, 90f - halfSpan, 90f + halfSpan);
			}
			transform.rotation = Quaternion.Euler(0f, 0f, _angle - 90f);
		}

		/// <summary>
		/// The pointer was released: shoots where it aimed.
		/// </summary>
		public void OnPointerReleased(Vector2 worldPosition)
		{
			OnPointerDragged(worldPosition);
			Shoot(_angle);
		}

		/// <summary>
		/// One shot a turn: only while the game waits for the cannon, and only with a living active
		/// character.
		/// </summary>
		public void Shoot(float angle)
		{
			if (Game.Instance == null || Game.Instance.CurrentPhase != Game.Phase.Canon)
				return;

			Character character = Game.Player.Deck.ActiveCharacter;
			if (character == null || character.IsDead)
				return;

			Vector2 position = (Vector2)transform.position + GameSettings.GameConstants.PlayerProjectileStartOffset * Vector2Utils.Euler(angle);
			Projectile projectile = character.ThrowProjectile(position, angle);
			ProjectileShot.Invoke(projectile, angle);
		}
	}
}
