/*
 * Shows one PvP opponent in a popup slot and starts a battle against that opponent. PvpPopup calls
 * Refresh with an opponent or with null; null hides the panel. StartBattle uses the opponent
 * stored by the last Refresh.
 */
using WelriTra.Data;
using static WelriTra.Data.Level;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class PvpOpponentPanel : MonoBehaviour
	{
		[SerializeField]
		private Text _name;

		[SerializeField]
		private Text _boostText;

		[SerializeField]
		private Text _gold;

		[SerializeField]
		private Text _rank;

		[SerializeField]
		private LevelRuleSlot _levelRule1;

		[SerializeField]
		private LevelRuleSlot _levelRule2;

		private PvpOpponentData _opponentData;

		public void Refresh(PvpOpponentData opponent)
		{
			_opponentData = opponent;

			// Visibility is set first, so a null opponent leaves the panel hidden before the early
			// return.
			gameObject.SetActive(opponent != null);

			if(opponent == null)
			{
				return;
			}

			// Opponents flagged IsLazy are shown under a generic localised name instead of their
			// own.
			string oppName = opponent.IsLazy ? Localisation.GetRawText("gamevoc_adventurer") : opponent.Name;
			_name.text = oppName;
			_boostText.text = PvpUtil.GetBoostString(opponent.Boost);
			_gold.text = opponent.GoldReward.ToString();
			_rank.text = PvpUtil.GetPvpRankString(opponent.Rank);

			// Only the first two rules are shown, one per slot; a missing index is passed on as
			// null.
			_levelRule1.DisplayRule(opponent.Rules.GetItemOrNull(0));
			_levelRule2.DisplayRule(opponent.Rules.GetItemOrNull(1));			
		}

		public void StartBattle()
		{
			// Checked before any opponent data is used, so a team that is too small only gets a
			// popup message.
			if(Game.NotEnoughCardsInTeam)
			{
				PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreCardsInDeck"), true, null);

				return;
			}

			Debug.LogFormat("Starting battle against {0} ({1})", _opponentData.Name, _opponentData.UserId);

			Game.PlayPvp(_opponentData.UserId);
		}

		private void CombineWaveWithWidgets(Wave wave, Wave widgetsWave)
		{
			wave.Widgets = widgetsWave.Widgets;
		}
	}
}
