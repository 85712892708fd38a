// Stand-in for the Unity engine (UnityEngine.dll): textures, sprites, materials, renderers, cameras,
// particles and animators. Nothing is drawn: these keep the values the game sets and reads. Images are
// read only for their size (PNG and JPEG headers); EncodeToPNG writes a real blank PNG of that size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum TextureFormat
	{
		ARGB32 = 5,
		RGB24 = 3,
		RGBA32 = 4
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// The format and mip chain are dropped here, while Unity keeps them on the texture.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

		/// <summary>Reads the size of a PNG or JPEG image; false for anything else, as Unity.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			if (data == null)
				return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length)
				{
					if (data[i] != 0xFF) { i++; continue; }
					byte marker = data[i + 1];
					int length = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						height = (data[i + 5] << 8) | data[i + 6];
						width = (data[i + 7] << 8) | data[i + 8];
						return true;
					}
					i += 2 + length;
				}
				return true;
			}
			width = height = 8;
			return false;
		}

		/// <summary>
		/// ReadPixels and Apply do nothing in this stub; in Unity, ReadPixels copies pixels from
		/// the active render target into the texture and Apply uploads the changes to the graphics
		/// card.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) { }

		public void Apply() { }

		public byte[] EncodeToPNG() { return BlankPng(width, height); }

		internal static byte[] BlankPng(int width, int height)
		{
			using (var png = new MemoryStream())
			{
				png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				var header = new byte[13];
				WriteInt(header, 0, width);
				WriteInt(header, 4, height);
				header[8] = 8;  // bit depth
				header[9] = 6;  // RGBA
				WriteChunk(png, "IHDR", header);
				using (var raw = new MemoryStream())
				{
					using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
					{
						var row = new byte[1 + width * 4];
						for (int y = 0; y < height; y++)
							z.Write(row, 0, row.Length);
					}
					WriteChunk(png, "IDAT", raw.ToArray());
				}
				WriteChunk(png, "IEND", new byte[0]);
				return png.ToArray();
			}
		}

		static void WriteInt(byte[] b, int offset, int v)
		{
			b[offset] = (byte)(v >> 24); b[offset + 1] = (byte)(v >> 16); b[offset + 2] = (byte)(v >> 8); b[offset + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] data)
		{
			var len = new byte[4];
			WriteInt(len, 0, data.Length);
			s.Write(len, 0, 4);
			var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
			s.Write(typeBytes, 0, 4);
			s.Write(data, 0, data.Length);
			uint crc = Crc(Crc(0xFFFFFFFFu, typeBytes), data) ^ 0xFFFFFFFFu;
			var c = new byte[4];
			WriteInt(c, 0, (int)crc);
			s.Write(c, 0, 4);
		}

		static uint Crc(uint crc, byte[] data)
		{
			foreach (byte b in data)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		public Bounds bounds
		{
			get { return new Bounds(new Vector3((0.5f * rect.width - pivot.x) / pixelsPerUnit, (0.5f * rect.height - pivot.y) / pixelsPerUnit), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit)); }
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit,
				name = texture == null ? string.Empty : texture.name
			};
		}
	}

	/// <summary>Editor drawing: nothing is drawn.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public class Shader : Object
	{
		/// <summary>
		/// This always gives a new shader with the asked name, while Unity returns null when no
		/// shader of that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; m_Values = new Dictionary<string, object>(source.m_Values); }

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string name, Color value) { m_Values[name] = value; }
		public Color GetColor(string name) { return m_Values.TryGetValue(name, out var v) ? (Color)v : Color.white; }
		public void SetFloat(string name, float value) { m_Values[name] = value; }
		public float GetFloat(string name) { return m_Values.TryGetValue(name, out var v) ? (float)v : 0f; }
	}

	/// <summary>The project's sorting layers: "Default", then each new name gets the next id.</summary>
	public static class SortingLayer
	{
		static readonly List<string> s_Names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			int i = s_Names.IndexOf(name);
			if (i < 0)
			{
				s_Names.Add(name);
				i = s_Names.Count - 1;
			}
			return i;
		}

		public static string IDToName(int id) { return id >= 0 && id < s_Names.Count ? s_Names[id] : string.Empty; }
	}

	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get { return SortingLayer.IDToName(sortingLayerID); } set { sortingLayerID = SortingLayer.NameToID(value); } }
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get; set; }

		/// <summary>As in Unity, reading material gives this renderer its own copy of the shared material.</summary>
		public Material material
		{
			get
			{
				if (m_Material == null)
					m_Material = sharedMaterial != null ? new Material(sharedMaterial) : new Material((Shader)null);
				return m_Material;
			}
			set { m_Material = value; }
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public sealed class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType(typeof(Camera)))
					if (c.CompareTag("MainCamera") && c.isActiveAndEnabled)
						return c;
				return null;
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;

		/// <summary>
		/// This resets to the identity matrix, whereas Unity goes back to the projection the camera
		/// computes from its own settings.
		/// </summary>
		public void ResetProjectionMatrix() { projectionMatrix = Matrix4x4.identity; }

		/// <summary>
		/// Both conversions always map as an orthographic camera and ignore projectionMatrix, while
		/// Unity also handles perspective cameras.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = orthographicSize * 2f, w = h * aspect;
			Vector3 local = new Vector3((position.x / Screen.width - 0.5f) * w, (position.y / Screen.height - 0.5f) * h, position.z);
			return transform.TransformPoint(local);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float h = orthographicSize * 2f, w = h * aspect;
			Vector3 local = transform.InverseTransformPoint(position);
			return new Vector3((local.x / w + 0.5f) * Screen.width, (local.y / h + 0.5f) * Screen.height, local.z);
		}
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
		public Color color { get; set; } = Color.white;
	}

	/// <summary>Legacy on-screen text component.</summary>
	public sealed class GUIText : Behaviour
	{
		public string text { get; set; }
	}

	public sealed class ParticleSystem : Component
	{
		bool m_Playing;

		public struct MainModule
		{
			internal ParticleSystem m_System;
			public float duration { get { return m_System.m_Duration; } }
		}

		public struct ColorOverLifetimeModule
		{
			internal ParticleSystem m_System;
			public bool enabled { get { return m_System.m_ColorOverLifetimeEnabled; } set { m_System.m_ColorOverLifetimeEnabled = value; } }
			public MinMaxGradient color { get { return m_System.m_ColorOverLifetime; } set { m_System.m_ColorOverLifetime = value; } }
		}

		public struct MinMaxGradient
		{
			public MinMaxGradient(Color color) { this.color = color; gradient = null; }
			public MinMaxGradient(Gradient gradient) { this.gradient = gradient; color = Color.white; }
			public Color color { get; set; }
			public Gradient gradient { get; set; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
			public static implicit operator MinMaxGradient(Gradient gradient) { return new MinMaxGradient(gradient); }
		}

		[SerializeField] internal float m_Duration = 5f;

		public float startSize { get; set; } = 1f;
		internal MinMaxGradient m_ColorOverLifetime;
		internal bool m_ColorOverLifetimeEnabled;

		public MainModule main { get { return new MainModule { m_System = this }; } }
		public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule { m_System = this }; } }
		public bool isPlaying { get { return m_Playing; } }

		public void Play() { m_Playing = true; }
		/// <summary>
		/// The withChildren argument is ignored in Play and Stop, whereas Unity also plays or stops
		/// the child particle systems.
		/// </summary>
		public void Play(bool withChildren) { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public void Stop(bool withChildren) { m_Playing = false; }

		/// <summary>No particle is simulated: a system is alive while it plays.</summary>
		public bool IsAlive() { return m_Playing; }
		public bool IsAlive(bool withChildren) { return m_Playing; }
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys = new GradientColorKey[0];
		public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();

		/// <summary>
		/// Play does nothing in this stub, whereas Unity switches to the named state; SetBool only
		/// records the value, and nothing here reads it back.
		/// </summary>
		public void Play(string stateName) { }
		public void Play(string stateName, int layer, float normalizedTime = 0f) { }
		public void SetBool(string name, bool value) { m_Bools[name] = value; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>A Hermite curve through its keys, evaluated as Unity does (clamped before and after).</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { }

		public int length { get { return keys.Length; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0)
				return 0f;
			if (time <= keys[0].time)
				return keys[0].value;
			var last = keys[keys.Length - 1];
			if (time >= last.time)
				return last.value;
			for (int i = 0; i < keys.Length - 1; i++)
			{
				var a = keys[i];
				var b = keys[i + 1];
				if (time > b.time)
					continue;
				float dt = b.time - a.time;
				if (dt <= 0f)
					return b.value;
				float t = (time - a.time) / dt;
				float t2 = t * t, t3 = t2 * t;
				return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
				       + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
			}
			return last.value;
		}
	}
}
