/*
 * Logs in with the stored credentials, refreshes the map, then logs the campaign of the level
 * whose id is set in the inspector; each step runs inside the previous step's callback.
 */
using MapUtility = WelriTra.MapUtility;
using UnityEngine;

namespace Testing
{
	public class MapUtilityTest : MonoBehaviour
	{
		public int id;
		public void Start()
		{
			WelriTra.ServerConnection.LoginAndGetPlayerInfo(WelriTra.ServerConnection.EmailOrUsername, WelriTra.ServerConnection.Password, message => 
				{
					WelriTra.ServerConnection.RefreshMap(msg => 
						{
							var level = MapUtility.GetLevelFromId(id);
							Debug.Log(MapUtility.GetCampaign(level));
						});
				}, false);
		}
	}
}
