/*
 * Fills an ad-reward dialog from the shop offer named "Ad Reward". The offer's first gain picks
 * the stamina or gems wording, the currency icon and the quantity text. Setup returns false
 * without marking the popup as set up whenever a piece is missing. Showing the popup retries Setup
 * if it has not yet succeeded.
 */
using System.Linq;
using WelriTra;
using WelriTra.Data;
using UnityEngine;
using UnityEngine.UI;

public class FreeGemsAdPopup : DialogPopup, IShowEvent, IDisplayEvent
{
	void IShowEvent.Show()
	{
		if (!this._setupDone)
		{
			Debug.LogError("Showing poup while setup was not done. Trying...");
			this.Setup();
		}
	}

	public bool Setup()
	{
		Shop shop = IAP.Purchaser.Instance.Shop;
		if (shop == null)
		{
			Debug.LogError("Shop is null");
			return false;
		}
		ShopOffer shopOffer = shop.Offers.FirstOrDefault((ShopOffer o) => o.name == "Ad Reward");
		if (shopOffer == null)
		{
			Debug.LogError("adOffer not found");
			return false;
		}
		RewardType type = shopOffer.gains.FirstOrDefault<Gain>().type;
		if (type != RewardType.Stamina && type != RewardType.Gems)
		{
			Debug.LogError("adOffer gain is not stamina or gems");
			return false;
		}
		// The reward name builds the localisation keys. For a gems gain they are
		// popup_free_gems_title and popup_free_gems_message.
		string rewardName = (type == RewardType.Stamina) ? "stamina" : "gems";
		string title = Localisation.GetFormattedText("popup_free_" + rewardName + "_title");
		string message = Localisation.GetFormattedText("popup_free_" + rewardName + "_message");
		this._title.text = title;
		base.Message = message;
		Gain gain = shopOffer.gains.FirstOrDefault<Gain>();
		Sprite sprite = (gain != null) ? GameSettings.CurrencyGuiData.GetSprite(gain.type) : null;
		if (sprite != null)
		{
			this._currency.sprite = sprite;
		}
		else
		{
			// With no sprite the icon is hidden, and nothing here shows it again.
			this._currency.gameObject.SetActive(false);
		}
		this._gainText.text = Localisation.Number(gain.quantity);
		this._setupDone = true;
		return true;
	}

	[SerializeField]
	private Text _title;

	[SerializeField]
	private Image _currency;

	[SerializeField]
	private Text _gainText;

	private bool _setupDone;
}
