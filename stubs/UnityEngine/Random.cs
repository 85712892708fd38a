// Stand-in for the Unity engine (UnityEngine.dll): Random and UnityEngine.Assertions.
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Random = new System.Random();

		public static float value { get { return (float)s_Random.NextDouble(); } }

		/// <summary>Between min and max, both included.</summary>
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

		/// <summary>From min included to max excluded; min when max is not above it.</summary>
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
	}
}

namespace UnityEngine.Assertions
{
	/// <summary>A file names the namespace (a using); nothing of it is called.</summary>
	public static class Assert
	{
	}
}
