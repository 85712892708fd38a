/*
 * Shows a per-turn hit count that catches up step by step with the DamagesThisTurn total of
 * Game.Instance.EnemiesThisTurn. Each frame it raises the shown value by one, at most every
 * _minIncreaseDelay seconds of unscaled time. After _minResetDelay it drops the value straight to
 * a lower total. It hides the text at zero and invokes OnHitIncrease on each animated change.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using UnityEvent = UnityEngine.Events.UnityEvent;

namespace WelriTra
{
	public class HitCounter : MonoBehaviour
	{
		[SerializeField]
		private Text _text;

		[SerializeField]
		public float _minIncreaseDelay = 0.5f;
		[SerializeField]
		public float _minResetDelay = 1.0f;

		public UnityEvent OnHitIncrease = new UnityEvent();

		private int _lastValue;
		private float _lastUpdateTime;

		private void Start()
		{
			this._lastValue = 0;
			this._text.text = string.Empty;
		}

		private void Update()
		{
			int realValue = 0;
			if (Game.Instance != null && Game.Instance.EnemiesThisTurn != null)
			{
				realValue = Game.Instance.EnemiesThisTurn.Sum(e => e.DamagesThisTurn);
			}

			bool animate = false;
			// Example: with the default 0.5 s delay, a total that jumps from 0 to 3 is shown as 1,
			// 2 and 3 about half a second apart.
			if (realValue > this._lastValue && this._lastUpdateTime + this._minIncreaseDelay <= Time.unscaledTime)
			{
				this._lastValue += 1;
				animate = true;
			}
			else if (realValue < this._lastValue && this._lastUpdateTime + this._minResetDelay <= Time.unscaledTime)
			{
				// A drop to a positive total counts as an animated change and fires OnHitIncrease
				// too. A drop to zero clears the text without restarting the delay timer.
				if (realValue > 0)
				{
					this._lastValue = realValue;
					animate = true;
				}
				else
				{
					this._lastValue = 0;
				}
			}

			this._text.text = this._lastValue <= 0 ? string.Empty : Localisation.GetFormattedText("hit_counter_full_chain", Localisation.GetRawText("hit_counter_prefix"), this._lastValue, Localisation.GetRawText("hit_counter_sufix"));

			if (animate)
			{
				this._lastUpdateTime = Time.unscaledTime;

				if (this.OnHitIncrease != null)
				{
					this.OnHitIncrease.Invoke();
				}
			}
		}
	}
}
