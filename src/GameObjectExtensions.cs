/*
 * Adds GameObject shortcuts. The immediate-children lookups forward to the Transform versions, one
 * lookup returns the first match or null, and one adds a component whose values are copied from
 * another by reflection.
 */
using UnityEngine;
using System.Linq;
using System.Reflection;

public static class GameObjectExtensions
{
	public static T GetComponentInImmediateChildren<T>(this GameObject aThis) where T : class
	{
		return aThis.transform.GetComponentInImmediateChildren<T>();
	}

	public static T[] GetComponentsInImmediateChildren<T>(this GameObject aThis) where T : class
	{
		return aThis.transform.GetComponentsInImmediateChildren<T>();
	}

	public static T GetComponentInChildren<T>(this GameObject aThis, bool includeInactive) where T : class
	{
		T toReturn = null;

		// Using the unity inbuild method.
		var components = aThis.GetComponentsInChildren<T>(includeInactive);

		if (components.Length > 0)
			toReturn = components[0];

		return toReturn;
	}

	public static T CopyComponent<T>(this GameObject aThis, T source) where T : Component
	{
		T copy = aThis.AddComponent<T>();

		// Fields are blind copied by values. (public and private)
		var fields = typeof(T).GetFields();

		foreach (FieldInfo field in fields)
		{
			field.SetValue(copy, field.GetValue(source));
		}

		foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite))
		{
			// Each readable and writable public property is copied on its own; one that throws is
			// logged and the rest are still copied.
			try { property.SetValue(copy, property.GetValue(source, null), null); }
			catch { Debug.LogError("Failed to copy property " + property + " for type " + typeof(T)); }
		}

		return copy;
	}
}
