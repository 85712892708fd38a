using UnityEngine;

// This class offers the ability to call normalize on a vector from a static context.
// The reason is, you can pass this function as a delegate to another function.
// Other functions would be forced to take a ref parameter.
public static class Vector2Utils
{
	public static Vector2 Normalize(Vector2 aVector2)
	{
		return aVector2.normalized;
	}

	/// <summary>
	/// Unit vector for an angle in degrees, counterclockwise from +x: 90 gives (0, 1).
	/// </summary>
	public static Vector2 Euler(float angle)
	{
		float a = angle * Mathf.Deg2Rad;
		return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
	}
}

// A variety of extension methods for Vector2s.
public static class Vector2Extensions
{
	// Returns a new Vector2 rotated by the specified number of degrees.
	public static Vector2 Rotate(this Vector2 aVector2, float aAngleInDegrees)
	{
		float sinAngle = Mathf.Sin(aAngleInDegrees * Mathf.Deg2Rad);
		float cosAngle = Mathf.Cos(aAngleInDegrees * Mathf.Deg2Rad);
		
		float x = aVector2.x;
		float y = aVector2.y;
		
		// Standard 2D rotation matrix with positive angles counterclockwise: (1, 0) rotated by 90
		// gives about (0, 1).
		return new Vector2(cosAngle * x - sinAngle * y,
			sinAngle * x + cosAngle * y);
	}
}
