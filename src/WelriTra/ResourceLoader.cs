using System;
using System.Linq;

namespace WelriTra
{
	public static class ResourceLoader
	{
		/// <summary>
		/// The components that load resources (those implementing IResourceLoader), so their
		/// instances can be found in the scene.
		/// </summary>
		public static Type[] FindResourceLoaderTypes()
		{
			return typeof(IResourceLoader).Assembly.GetTypes()
				.Where(t => typeof(IResourceLoader).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract && typeof(UnityEngine.Object).IsAssignableFrom(t))
				.ToArray();
		}
	}
}
