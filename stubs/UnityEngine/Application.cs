// Stand-in for the Unity engine (UnityEngine.dll): Application, PlayerPrefs, SystemInfo, Screen,
// Input and QualitySettings. Paths are real folders; PlayerPrefs are kept in a JSON file under
// Application.persistentDataPath; there is no device, so Input reports only what the start or a test presses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum SystemLanguage
	{
		Arabic = 1,
		Chinese = 6,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Korean = 23,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Turkish = 37,
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		Unknown = 42
	}

	public static class Application
	{
		internal static string s_PersistentDataPath;

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// Always LinuxPlayer, whatever the host system, where Unity reports the platform actually
		/// running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return Engine.NetworkReachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; } }
		public static int targetFrameRate { get; set; } = -1;
		public static string identifier { get { return "com.example.welritra"; } }

		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string persistentDataPath
		{
			get
			{
				// The WELRITRA_DATA_PATH environment variable, read once on first use, can move
				// the folder; Unity's persistentDataPath reads no such variable.
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = Environment.GetEnvironmentVariable("WELRITRA_DATA_PATH")
					                       ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WelriTra");
				Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				// Languages not listed here come out as English, where Unity reports the language
				// itself or Unknown; every Chinese culture gives ChineseSimplified.
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
					case "ar": return SystemLanguage.Arabic;
					case "zh": return SystemLanguage.ChineseSimplified;
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "it": return SystemLanguage.Italian;
					case "ja": return SystemLanguage.Japanese;
					case "ko": return SystemLanguage.Korean;
					case "pt": return SystemLanguage.Portuguese;
					case "ru": return SystemLanguage.Russian;
					case "es": return SystemLanguage.Spanish;
					case "tr": return SystemLanguage.Turkish;
					default: return SystemLanguage.English;
				}
			}
		}

		/// <summary>There is no browser: the address is logged.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>There is no page around the player: the script is logged.</summary>
		public static void ExternalEval(string script)
		{
			Debug.Log("Application.ExternalEval: " + script);
		}

		public static void Quit()
		{
			Engine.Quit();
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_Values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		internal static void Reload() { s_Values = null; }

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return s_Values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			// Each set rewrites the whole file at once, where Unity holds changes in memory until
			// Save or quit.
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? string.Empty); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out int i) ? i : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }
		public static string deviceModel { get { return "PC"; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static string processorType { get { return Environment.ProcessorCount + " cores"; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsMemorySize { get { return 0; } }

		/// <summary>Made once per data folder and kept there, like a device's id.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "device-id");
				if (!File.Exists(file))
					File.WriteAllText(file, Guid.NewGuid().ToString("N"));
				return File.ReadAllText(file).Trim();
			}
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Settable, and 1080 by 1920 until set, where Unity's are read-only and give the window's
		/// size.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Tab = 9,
		Return = 13,
		Escape = 27,
		RightShift = 303,
		LeftShift = 304
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	/// <summary>
	/// There is no keyboard or touch screen: a key is down only for the frame that the start or a
	/// test presses it in (Engine.PressKey). The mouse is where the start or a test puts it
	/// (Engine.SetPointer).
	/// </summary>
	public static class Input
	{
		internal static Vector3? s_Pointer;
		internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

		/// <summary>
		/// Counts keys only, not mouse buttons, unlike Unity's anyKeyDown.
		/// </summary>
		public static bool anyKeyDown { get { return s_KeysDown.Count > 0; } }
		public static Vector3 mousePosition { get { return s_Pointer ?? Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static bool GetKey(KeyCode key) { return s_KeysDown.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
		/// <summary>
		/// The left button counts as held whenever a pointer has been set, and GetMouseButtonDown
		/// is never true, unlike Unity, which follows the real button.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && s_Pointer.HasValue; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
	}
}
