// Stand-in for the Unity engine (UnityEngine.dll): 2D physics. There is no simulation: bodies keep
// their velocity, forces and mass; collision messages reach the game when something calls them as the
// physics engine would. The queries (OverlapCircle, OverlapPoint, Raycast) test the enabled circle and
// box colliders of the loaded scenes geometrically. Layer names are the project's settings: the
// built-in ones, then each new name takes the next user layer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly List<string> s_Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

		public int value { get; set; }

		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

		/// <summary>
		/// Unknown names are added as the next free layer until 32 exist, and -1 is returned only
		/// after that; Unity instead returns -1 for any name not set up in the project.
		/// </summary>
		public static int NameToLayer(string layerName)
		{
			int i = s_Layers.IndexOf(layerName);
			if (i >= 0)
				return i;
			if (s_Layers.Count >= 32)
				return -1;
			s_Layers.Add(layerName);
			return s_Layers.Count - 1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames)
			{
				int l = NameToLayer(n);
				if (l >= 0)
					mask |= 1 << l;
			}
			return mask;
		}
	}

	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	public enum RigidbodyInterpolation2D
	{
		None = 0,
		Interpolate = 1,
		Extrapolate = 2
	}

	public sealed class Rigidbody2D : Component
	{
		public RigidbodyInterpolation2D interpolation { get; set; }

		/// <summary>Without simulation the body is placed there at once.</summary>
		public void MovePosition(Vector2 position) { this.position = position; }

		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public bool isKinematic { get; set; }
		public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }

		/// <summary>A force changes the velocity as one physics step would (impulse: at once).</summary>
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (isKinematic || mass <= 0f)
				return;
			velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}

		/// <summary>
		/// Here a body is asleep only while both velocities are exactly zero, whereas Unity puts a
		/// body to sleep after it has stayed below its sleep thresholds for a time.
		/// </summary>
		public bool IsSleeping() { return velocity == Vector2.zero && angularVelocity == 0f; }
		public void Sleep() { velocity = Vector2.zero; angularVelocity = 0f; }
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }

		internal Vector2 WorldCenter { get { return transform.TransformPoint(offset); } }

		internal float Scale
		{
			get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
		}

		/// <summary>Distance from the point to the collider's surface, negative inside.</summary>
		internal virtual float Distance(Vector2 point) { return (point - WorldCenter).magnitude; }

		public bool OverlapPoint(Vector2 point) { return Distance(point) <= 0f; }

		/// <summary>
		/// This is always a zero-size box at the collider's centre, whereas Unity's bounds enclose
		/// the whole circle or box shape.
		/// </summary>
		public Bounds bounds { get { return new Bounds(WorldCenter, Vector3.zero); } }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;

		internal override float Distance(Vector2 point) { return (point - WorldCenter).magnitude - radius * Scale; }
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;

		internal override float Distance(Vector2 point)
		{
			Vector2 local = transform.InverseTransformPoint(point);
			local -= offset;
			float dx = Mathf.Abs(local.x) - size.x / 2f, dy = Mathf.Abs(local.y) - size.y / 2f;
			var outside = new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f));
			float d = outside.magnitude + Mathf.Min(Mathf.Max(dx, dy), 0f);
			return d * Scale;
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
	}

	/// <summary>What the physics engine hands to OnCollisionEnter2D; built by whoever calls the message.</summary>
	public class Collision2D
	{
		public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, ContactPoint2D[] contacts = null)
		{
			this.collider = collider;
			this.otherCollider = otherCollider;
			this.relativeVelocity = relativeVelocity;
			this.contacts = contacts ?? new ContactPoint2D[0];
		}

		public Collider2D collider { get; private set; }
		public Collider2D otherCollider { get; private set; }
		public Vector2 relativeVelocity { get; private set; }
		public ContactPoint2D[] contacts { get; private set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
	}

	public class Rigidbody : Component
	{
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;

		static IEnumerable<Collider2D> Colliders(int layerMask)
		{
			return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).Where(c => c.Distance(point) <= radius).ToArray();
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			return Colliders(layerMask).FirstOrDefault(c => c.Distance(point) <= 0f);
		}

		/// <summary>Marches along the ray and returns the first collider it enters.</summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			direction = direction.normalized;
			// An infinite distance is cut to 100000 units here, while Unity's ray has no such
			// limit.
			float max = float.IsInfinity(distance) ? 1e5f : distance;
			var colliders = Colliders(layerMask).ToList();
			float travelled = 0f;
			while (travelled <= max && colliders.Count > 0)
			{
				Vector2 p = origin + direction * travelled;
				float nearest = float.MaxValue;
				foreach (var c in colliders)
				{
					float d = c.Distance(p);
					if (d <= 1e-4f)
						return new RaycastHit2D { collider = c, point = p, distance = travelled };
					nearest = Mathf.Min(nearest, d);
				}
				travelled += Mathf.Max(nearest, 1e-3f);
			}
			return new RaycastHit2D();
		}

		/// <summary>
		/// This is empty in this stub, so calling it has no effect; in Unity it makes the two
		/// colliders stop colliding with each other.
		/// </summary>
		public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true) { }
	}
}
