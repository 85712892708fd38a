/*
 * Shows one reward card in a carousel slot through its card info panel, with a lock image toggled
 * over it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselCardItem : MonoBehaviour {

	[SerializeField]
	private WelriTra.CardInfoPanel _cardInfoPanel;

	[SerializeField]
	private Image _lock;

	public void Refresh(WelriTra.Data.PlayerCardLevel card, bool locked){
		_cardInfoPanel.UpdateForCard (card);
		_lock.gameObject.SetActive (locked);
	}
}
