/*
 * Holds a display name and a prefab reference for an object offered in the level editor.
 */
using UnityEngine;

namespace WelriTra
{
	public class LevelEditorWidget : MonoBehaviour
	{
		[SerializeField, Tooltip("Nice name to display in the level editor")] 
		string _editorName;

		public string NiceName { get { return _editorName; } }

		[HideInInspector] public GameObject Prefab;		
	}
}
