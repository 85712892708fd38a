/*
 * Fills the carousel's card slots with the card reward of each campaign star, one slot per frame.
 * A slot is locked while its star is not completed, and stars without a reward hide their slot.
 */
using UnityEngine;
using System.Collections;
using WelriTra.Data;

public class CampaignCardRewardsDisplay : MonoBehaviour {

	[SerializeField]
	private Transform _root;

	[SerializeField]
	private Carousel _carousel;

	[SerializeField]
	private CarouselCardItem[] _cardItems;

	public void Refresh(Campaign campaign, int completed){
		
		// The coroutine waits a frame before touching any slot, so the carousel Refresh below runs
		// before any slot is filled or hidden.
		StartCoroutine (SetCardRewardSlot (campaign));

		_carousel.Refresh ();
	}

	IEnumerator SetCardRewardSlot(Campaign campaign){
		
		yield return null;

		// Slots are matched to stars by index, so _cardItems needs at least as many entries as
		// Stars or the indexing throws.
		for(int i = 0; i < campaign.Stars.Count; i++){
			UpdateCardReward (_cardItems[i], campaign.Stars[i]);
			yield return null;
		}
	}

	void UpdateCardReward(CarouselCardItem item, CampaignStar campaignStar){

		// A reward id of zero or less means the star has no card, and its slot is deactivated.
		var active = campaignStar.CardRewardUnid > 0;
		item.gameObject.SetActive (active);

		if (active) {
			var cardData = WelriTra.ServerConnection.FindCardByUnid (campaignStar.CardRewardUnid);
			if (cardData == null) {
				Debug.LogError ("FindCardByUnid returned null in CampaignPanel.UpdateCardReward()");
				return;
			}

			var rewardCard = PlayerCardLevel.CreateTemporary (cardData.Unid,false);

			var showLock = !WelriTra.MapUtility.IsCompleted (campaignStar);
			item.Refresh (rewardCard, showLock);
		} else {
			Debug.LogWarning ("No card reward for this star");
		}
	}
}
