/*
 * Slides a stamina bar in or out along its anchored x with a SmoothDampTween. Each frame while
 * logged in, it shows the countdown to the next stamina gain and fills the bar by stamina over
 * maximum. Once the countdown runs out, player info is refreshed about every five seconds while
 * stamina is below maximum.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class StaminaBar : MonoBehaviour
	{
		[SerializeField] Image _barImage;
		[SerializeField] Text _countdownTimer;
		[SerializeField] private float _outXPos = -200; 
		private float refreshCheckTimer = 5;
		private bool _outOfDateRefreshDone = false;
		private SmoothDampTween _tween = null;

		public void ShowBar()
		{
			HideOrShowBar (true);
		}

		public void HideBar()
		{
			HideOrShowBar (false);
		}

		void HideOrShowBar(bool show)
		{
			gameObject.SetActive(true);

			var pos = GetComponent<RectTransform>().anchoredPosition3D;
			// Hiding keeps the object active and slides it to _outXPos; showing slides it back to
			// x 0.
			pos.x = show ? 0 : _outXPos; 
			if (_tween != null)
			{
				_tween.WrapToEnd();
			}
			_tween = SmoothDampTween.StartNew(this, GetComponent<RectTransform>(), pos, 0.1f);
		}

		private void Start()
		{
			_countdownTimer.text = string.Empty;
		}
		
		void Update ()
		{
			if (ServerConnection.IsLoggedIn)
			{
				if (ServerConnection.PlayerInfo == null)
				{
					return;
				}

			    int totalSeconds = ServerConnection.PlayerInfo.StaminaNextGain;

			    // Example: StaminaNextGain 125 with 5 seconds elapsed since CreationTime leaves
			    // 120, which is shown as 02:00.
			    totalSeconds -= (int) (DateTime.UtcNow - ServerConnection.PlayerInfo.CreationTime).TotalSeconds;

				if (totalSeconds <= 0)
				{
					if (_countdownTimer.text != "--:--")
					{
						_countdownTimer.text = "--:--";
					}
					if (refreshCheckTimer <= 0 && ServerConnection.PlayerInfo.Stamina < ServerConnection.PlayerInfo.MaxStamina)
					{
                        ServerConnection.RefreshPlayerInfo();
						refreshCheckTimer = 5;
					}
					else
					{
						refreshCheckTimer -= Time.deltaTime;
					}
				}
				else
				{
					var minutes = (totalSeconds / 60).ToString("D2");
					var seconds = (totalSeconds % 60).ToString("D2");

                        _countdownTimer.text = Localisation.Number(minutes) + ":" + Localisation.Number(seconds);
				}

				var staminaMax = ServerConnection.PlayerInfo.MaxStamina;
				_barImage.fillAmount = (float) ServerConnection.PlayerInfo.Stamina / (float) staminaMax;
			}
		}
	}
}
