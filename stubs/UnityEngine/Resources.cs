// Stand-in for the Unity engine (UnityEngine.dll): Resources and JsonUtility. Resources.Load reads the
// files copied from src/Resources next to the program: a settings asset is a JSON file that names its
// type in "$type" and holds its serialized fields; an image file becomes a blank Texture2D or Sprite of
// its size. JsonUtility fills serialized fields the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
		static readonly string[] s_ImageExtensions = { ".png", ".jpg" };

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			if (s_Loaded.TryGetValue(key, out var cached) && cached != null)
				return cached;
			Object asset = null;
			string json = Path.Combine(Root, path + ".json");
			if (File.Exists(json))
				asset = JsonUtility.LoadAsset(File.ReadAllText(json), Path.GetFileName(path));
			else
			{
				string image = s_ImageExtensions.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
				if (image != null)
				{
					var texture = new Texture2D(2, 2) { name = Path.GetFileName(path) };
					texture.LoadImage(File.ReadAllBytes(image));
					// Any image loads as a Sprite whenever a Sprite is asked for; Unity returns a
					// Sprite only when the texture was imported as one.
					asset = systemTypeInstance == typeof(Sprite)
						? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f))
						: texture;
					asset.name = Path.GetFileName(path);
				}
			}
			if (asset != null && !systemTypeInstance.IsInstanceOfType(asset))
				asset = null;
			s_Loaded[key] = asset;
			return asset;
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			return Engine.FindObjects(typeof(T), true).Cast<T>().ToArray();
		}

		/// <summary>
		/// Nothing is unloaded, and the returned operation is already complete; Unity frees
		/// unreferenced assets and finishes the operation later.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}

	public static class JsonUtility
	{
		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

		public static object FromJson(string json, Type type)
		{
			using (var doc = JsonDocument.Parse(json))
				return Convert(doc.RootElement, type, null);
		}

		internal static Object LoadAsset(string json, string name)
		{
			using (var doc = JsonDocument.Parse(json))
			{
				string typeName = doc.RootElement.GetProperty("$type").GetString();
				Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
				if (type == null)
				{
					Debug.LogError("Unknown asset type " + typeName);
					return null;
				}
				var asset = (Object)Activator.CreateInstance(type, true);
				Cloner.InitSerializedDefaults(asset);
				Populate(doc.RootElement, asset);
				asset.name = name;
				if (asset is ScriptableObject)
				{
					Engine.CallMessage(asset, "Awake");
					Engine.CallMessage(asset, "OnEnable");
				}
				return asset;
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
			       && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		static void Populate(JsonElement json, object target)
		{
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f) && json.TryGetProperty(f.Name, out var value))
						f.SetValue(target, Convert(value, f.FieldType, f.GetValue(target)));
		}

		static object Convert(JsonElement e, Type type, object existing)
		{
			if (e.ValueKind == JsonValueKind.Null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string))
				return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (type == typeof(bool))
				return e.ValueKind == JsonValueKind.True || (e.ValueKind == JsonValueKind.Number && e.GetInt32() != 0);
			if (type.IsEnum)
				return e.ValueKind == JsonValueKind.String ? Enum.Parse(type, e.GetString()) : Enum.ToObject(type, e.GetInt64());
			if (type.IsPrimitive)
				return System.Convert.ChangeType(e.GetDouble(), type, System.Globalization.CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(type))
				return e.ValueKind == JsonValueKind.String ? Placeholder(e.GetString(), type) : null;
			if (type.IsArray)
			{
				var items = e.EnumerateArray().ToList();
				var array = Array.CreateInstance(type.GetElementType(), items.Count);
				for (int i = 0; i < items.Count; i++)
					array.SetValue(Convert(items[i], type.GetElementType(), null), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (var item in e.EnumerateArray())
					list.Add(Convert(item, type.GetGenericArguments()[0], null));
				return list;
			}
			object target = existing ?? Activator.CreateInstance(type, true);
			Populate(e, target);
			return target;
		}

		// An asset reference in a settings file is the asset's path under Resources; art that is not
		// there is a blank placeholder of that name.
		static Object Placeholder(string path, Type type)
		{
			var asset = Resources.Load(path, type);
			if (asset != null)
				return asset;
			if (type == typeof(Sprite))
				asset = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
			else if (type == typeof(Texture2D) || type == typeof(Texture))
				asset = new Texture2D(4, 4);
			else if (!type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
				asset = (Object)Activator.CreateInstance(type);
			if (asset != null)
				asset.name = Path.GetFileName(path);
			return asset;
		}
	}
}
