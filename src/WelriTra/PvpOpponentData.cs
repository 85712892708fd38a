/*
 * Carries one PvP opponent as sent by the server, filled by the shared JSON serializer through
 * CreateFromJsonDict. PvpOpponentPanel displays it and PvpPopup shows an array of them.
 */
using System.Collections.Generic;
using static WelriTra.Data.Level;
using Tools;

namespace WelriTra
{
	public class PvpOpponentData
	{
		[JsonSerializable]
		public string Name { get; set; }

		[JsonSerializable]
		public int UserId { get; set; }

		[JsonSerializable]
		public bool IsLazy { get; set; }

		[JsonSerializable]
		public int Rank { get; set; }

		[JsonSerializable]
		public float Boost { get; set; }

		[JsonSerializable]
		public string AvatarImageName { get; set; }

		[JsonSerializable]
		public int GoldReward { get; set; }
		
		[JsonSerializable]
		public Rule[] Rules { get; set; }

		/// <summary>
		/// A null or empty dictionary both give null. PvpOpponentPanel treats null as an empty slot
		/// and hides itself.
		/// </summary>
		public static PvpOpponentData CreateFromJsonDict(Dictionary<string, object> jsonDict)
		{
			if(jsonDict == null || jsonDict.Count == 0)
			{
				return null;
			}

			PvpOpponentData opponentData = new PvpOpponentData();

			JsonSerialization.DeserializeFlaggedProperties(opponentData, jsonDict, true);

			return opponentData;
		}
	}
}
