/*
 * Maps campaign map-point states to pin sprites through a serialized list kept in a
 * ScriptableObject asset.
 */
using System;
using System.Linq;
using UnityEngine;

namespace WelriTra
{
	[Serializable]
	public class CampaignPinsGuiData : ScriptableObject
	{
		public Sprite GetSprite(MapPoint.State state)
		{
			Sprite sprite = null;
			// The first entry with a matching state wins. With no match the result is null and a
			// warning is logged.
			CampaignPinsGuiData.CampaignPinSprite pinSprite = this._sprites.FirstOrDefault((CampaignPinsGuiData.CampaignPinSprite x) => x.CampaignState == state);
			if (pinSprite != null)
			{
				sprite = pinSprite.Sprite;
			}
			else
			{
				Debug.LogWarning("Missing sprite for campaign state " + state);
			}
			return sprite;
		}

		[SerializeField]
		private CampaignPinsGuiData.CampaignPinSprite[] _sprites;

		[Serializable]
		private class CampaignPinSprite
		{
			public MapPoint.State CampaignState;

			public Sprite Sprite;
		}
	}
}
