// Stand-in for the Unity engine (UnityEngine.dll): Random and UnityEngine.Assertions.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static void InitState(int seed) { s_Random = new System.Random(seed); }

		public static float value { get { return (float)s_Random.NextDouble(); } }

		/// <summary>Between min and max, both included.</summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		/// <summary>From min included to max excluded; min when max is not above it.</summary>
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
	}
}

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
				Debug.unityLogger.LogFormat(LogType.Assert, null, "{0}", message ?? "Assertion failed. Value was False");
		}
	}
}
