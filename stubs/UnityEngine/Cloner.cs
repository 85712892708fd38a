// Stand-in for the Unity engine: what Instantiate does. It copies a hierarchy with its components,
// copying their serialized fields (public or [SerializeField], not [NonSerialized]) and pointing the
// references that lead inside the copied hierarchy at the copies, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const int MaxDepth = 10;

		internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			var pairs = new List<KeyValuePair<Component, Component>>();
			var clone = CloneObject(source, null, map, pairs);
			foreach (var kv in pairs)
				CopyFields(kv.Key, kv.Value, map);
			return clone;
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject(source.name);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.tag = source.tag;
			go.layer = source.layer;
			if (source.transform is RectTransform srcRect)
			{
				var rect = new RectTransform();
				Engine.ReplaceTransform(go, rect);
				rect.m_AnchorMin = srcRect.m_AnchorMin;
				rect.m_AnchorMax = srcRect.m_AnchorMax;
				rect.m_SizeDelta = srcRect.m_SizeDelta;
				rect.m_Pivot = srcRect.m_Pivot;
			}
			var t = go.transform;
			t.m_LocalPosition = source.transform.m_LocalPosition;
			t.m_LocalRotation = source.transform.m_LocalRotation;
			t.m_LocalScale = source.transform.m_LocalScale;
			map[source] = go;
			map[source.transform] = t;
			if (parent != null)
				Engine.Reparent(t, parent);

			foreach (var c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Engine.AttachComponent(go, copy);
				if (c is Behaviour b)
					((Behaviour)copy).m_Enabled = b.m_Enabled;
				map[c] = copy;
				pairs.Add(new KeyValuePair<Component, Component>(c, copy));
			}
			foreach (var child in source.transform.m_Children.ToArray())
				CloneObject(child.gameObject, t, map, pairs);
			return go;
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Object).Assembly;
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type)
		{
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f))
						yield return f;
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
		{
			foreach (var f in SerializedFields(source.GetType()))
				f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null)
				return null;
			if (value is Object o)
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			var type = value.GetType();
			// A struct is returned as it stands, so an array it holds stays shared and an object
			// reference it holds into the hierarchy still points at the source; Unity's serializer
			// copies [Serializable] structs field by field and remaps those references.
			if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
				return value;
			if (depth >= MaxDepth)
				return null;
			if (value is Array array)
			{
				var copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in (IList)value)
					list.Add(CopyValue(item, map, depth + 1));
				return list;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				var copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			// A value of any other type in a serialized field (a Dictionary, or a class without
			// [Serializable]) is passed on by reference, so source and copy share it; Unity does
			// not serialize such types, so its copy keeps what its own field initializer gives.
			return value;
		}

		/// <summary>
		/// What Unity's serializer gives a new component or asset: serialized strings, arrays, lists and
		/// serializable classes that are still null get an empty value.
		/// </summary>
		internal static void InitSerializedDefaults(object target, int depth = 0)
		{
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.GetValue(target) != null)
					continue;
				var empty = EmptyValue(f.FieldType, depth);
				if (empty != null)
					f.SetValue(target, empty);
			}
		}

		static object EmptyValue(Type type, int depth)
		{
			if (type == typeof(string))
				return string.Empty;
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return Activator.CreateInstance(type);
			if (depth < MaxDepth && !type.IsValueType && !type.IsAbstract && !type.IsGenericType && !typeof(Object).IsAssignableFrom(type)
			    && type.IsDefined(typeof(SerializableAttribute), false)
			    && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				var value = Activator.CreateInstance(type, true);
				InitSerializedDefaults(value, depth + 1);
				return value;
			}
			return null;
		}

		internal static object ShallowClone(object o)
		{
			var method = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
			return method.Invoke(o, null);
		}
	}
}
