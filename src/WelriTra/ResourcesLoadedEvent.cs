/*
 * Each frame, finds all live instances of the resource loader types listed at Start. Once all of
 * them report finished loading, it invokes ResourcesLoaded and destroys this component, so the
 * event fires at most once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace WelriTra
{
	public class ResourcesLoadedEvent : MonoBehaviour
	{
		public UnityEvent ResourcesLoaded = new UnityEvent();
		private Type[] _resourceLoaderTypes;

		private void Start()
		{
			this._resourceLoaderTypes = ResourceLoader.FindResourceLoaderTypes();
		}

		private void Update()
		{
			if (ResourcesLoaded != null && _resourceLoaderTypes != null)
			{
				var loaders = _resourceLoaderTypes.SelectMany(FindObjectsOfType);
				// All is true for an empty sequence, so the event fires as soon as no loader
				// instances exist.
				if (loaders.All(r => (r as IResourceLoader).HasFinishedLoading))
				{
					ResourcesLoaded.Invoke();
					Destroy(this);
				}
			}
		}
	}
}
