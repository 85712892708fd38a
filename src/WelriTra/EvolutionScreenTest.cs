/*
 * Sets up an EvolutionScreen with a made-up player and an empty collection, then shows it for the
 * card named in _cardName at _level. Awake hides _root until ServerConnection.UpdateGameCards has
 * fetched the cards and calls RunTest, and the refresh button reruns the same setup.
 */
using UnityEngine;
using System.Linq;
using WelriTra.Data;

namespace WelriTra
{
	/// <summary>
	/// Script used to test the evolution screen.
	/// </summary>
	public class EvolutionScreenTest : MonoBehaviour
	{
		[SerializeField]
		private EvolutionScreen _screen;

		[SerializeField]
		private GameObject _root;

		[Space]
		[SerializeField]
		private string _cardName = "Abethia Queen's Virbulo";
		[SerializeField]
		private int _level = 1;
		[SerializeField]
		private int _playerCrystals = 200;
		[SerializeField]
		private int _playerGems = 200;

		private void Awake()
		{
			Debug.Log("Cards loading...");
			_root.SetActive(false);
			ServerConnection.UpdateGameCards(RunTest);
		}

		private void RunTest()
		{
			_root.SetActive(true);

			var playerInfo = new PlayerInfo();
			playerInfo.Crystals = _playerCrystals;
			playerInfo.Gems = _playerGems;
			playerInfo.CardBlockchainizedCount = 1;
			playerInfo.CardBlockchainizeMax = 3;
			_screen.PlayerInfo = playerInfo;

			var emptyCollection = new PlayerCardLevel[0];
			var collection = new PlayerCollection(emptyCollection, emptyCollection);
			// _level is 1-based, so level 1 picks the first entry; with no card of exactly this
			// name, FirstOrDefault yields a default pair and the lookup depends on that pair's
			// Value.
			int unid = ServerConnection._allCards
				.FirstOrDefault(c => c.Value.Name == _cardName)
				.Value.Levels.ElementAt(_level - 1).Unid;
			_screen.Collection = collection;

			var constants = ServerConnection.GameConstantsData;
			_screen.Constants = constants;

			_screen.SelectedPlayerCardLevel = PlayerCardLevel.CreateTemporary(unid, true);

			// This second assignment replaces the server constants set above with a fresh object
			// that carries only the blockchainize costs.
			var screenConstants = new WelritraConstantsData();
			screenConstants.blockchainizeCostPerOccurence = new[] { 10, 200, 300 };
			_screen.Constants = screenConstants;

			_screen.Show();
		}

		public void RefreshButtonAction()
		{
			RunTest();
		}
	}
}
