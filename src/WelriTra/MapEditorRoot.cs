/*
 * Marks an editor-only object that destroys itself as soon as play mode starts.
 */
using UnityEngine;

namespace WelriTra
{
	[ExecuteInEditMode]
	public class MapEditorRoot : MonoBehaviour
	{
		void Awake()
		{
			if (Application.isPlaying)
				Destroy(gameObject);
		}
	}
}
