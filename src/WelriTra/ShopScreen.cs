using System.Linq;
using UnityEngine;
using WelriTra.Data;

namespace WelriTra
{
	/// <summary>
	/// The shop page: shows the visible offers of one frame (gems or cards) in its panel.
	/// </summary>
	public class ShopScreen : MonoBehaviour, IShowEvent
	{
		[SerializeField] ShopPanel _shopPanel;

		ShopFrame _frame;

		public Shop Shop
		{
			get { return IAP.Purchaser.Instance == null ? null : IAP.Purchaser.Instance.Shop; }
		}

		/// <summary>
		/// The frame the page opens on when it is shown next.
		/// </summary>
		public void SetShopFrameBeforeShowing(ShopFrame frame)
		{
			_frame = frame;
		}

		/// <summary>
		/// Shows the offers of the frame, once the shop is loaded. The store's gems can't be bought
		/// from the web player, which is told to use the app instead.
		/// </summary>
		public void ShowFrame(ShopFrame frame)
		{
			_frame = frame;
			if (Shop == null)
			{
				IAP.Purchaser.Instance.RefreshShop(() => ShowFrame(frame));
				return;
			}

			var offers = Shop.Offers.Where(o => o.shopPage == frame && !o.hidden).ToArray();
			_shopPanel.Refresh(offers, frame == ShopFrame.BuyGems && Application.platform == RuntimePlatform.WebGLPlayer);

			if (frame == ShopFrame.BuyCards)
			{
				GameEvents.TriggerShopCardPageOpened();
			}
		}

		void IShowEvent.Show()
		{
			ShowFrame(_frame);
		}
	}
}
