/*
 * Stores a map-editor campaign location's name and required star count, plus a hidden serialized
 * id and last position. It runs in edit mode.
 */
using System;
using UnityEngine;

namespace WelriTra
{
	[ExecuteInEditMode]
	public class MapEditorCampaignLocation : MonoBehaviour
	{
		public string Name;
		public int RequiredStarsCount;
		[HideInInspector, SerializeField] int _campaignId;
		[HideInInspector, SerializeField] Vector2 _lastPosition;
		Action _moveCallback;
	}
}
