// Stand-in for the Unity engine (UnityEngine.dll): Time. The clock advances by one step each frame
// that Engine.RunFrame runs; scaled time follows timeScale, unscaled and "realtime" do not.
namespace UnityEngine
{
	public static class Time
	{
		static float s_TimeScale = 1f;
		static float s_LevelLoadTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float timeSinceLevelLoad { get { return time - s_LevelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Reset()
		{
			time = deltaTime = unscaledTime = unscaledDeltaTime = s_LevelLoadTime = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
		}

		internal static void BeginFrame(float step)
		{
			frameCount++;
			unscaledDeltaTime = step;
			unscaledTime += step;
			deltaTime = step * s_TimeScale;
			time += deltaTime;
		}

		internal static void LevelLoaded()
		{
			s_LevelLoadTime = time;
		}
	}
}
