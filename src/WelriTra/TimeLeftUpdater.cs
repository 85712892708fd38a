/*
 * Counts down to EndDate in a Text component, showing only the largest whole unit left (days, then
 * hours, minutes, seconds) and rewriting the text only when that unit's count changes. Once
 * EndDate has passed it shows the expired message and calls ExpiredCallback; while EndDate keeps
 * its default value the component does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	[RequireComponent(typeof(Text))]
	public class TimeLeftUpdater : MonoBehaviour
	{
		[HideInInspector]
		public DateTime EndDate;
		[HideInInspector]
		public Action ExpiredCallback;

		private TimeSpan lastTimeSpan;
		private Text timeText;

		void Start()
		{
			timeText = GetComponent<Text>();
			// MinValue has a large negative Days count, so the first update always writes text.
			lastTimeSpan = TimeSpan.MinValue;
		}

		void Update()
		{
			if (EndDate != default(DateTime))
				UpdateDate();
		}

		private void UpdateDate()
		{
			// Comparing against the current text makes this branch run once; later frames get a
			// negative span that matches no branch below, so the message stays and the callback is
			// not called again.
			if (EndDate < DateTime.Now && timeText.text != Localisation.GetFormattedText("shop_offer_expired"))
			{
				timeText.text = Localisation.GetFormattedText("shop_offer_expired");

				if (ExpiredCallback != null)
				{
					ExpiredCallback();
				}

				return;
			}

			TimeSpan offerTimeLeft = EndDate - DateTime.Now;

			// Example: 1 day 3 hours left shows the days text with 1, and hour changes leave it
			// alone until Days drops to 0.
			if (offerTimeLeft.Days >= 1)
			{
				if (lastTimeSpan.Days != offerTimeLeft.Days)
				{
					string suffix = Localisation.GetPluralSuffix(offerTimeLeft.Days);
					timeText.text = Localisation.GetFormattedText("shop_offer_days_left" + suffix, offerTimeLeft.Days);
					// Storing only whole days leaves Hours at 0, so on entering the hours branch
					// the first value (23) differs and is written; the same holds for FromHours
					// and FromMinutes below.
					lastTimeSpan = TimeSpan.FromDays(offerTimeLeft.Days);
				}
			}
			else if (offerTimeLeft.Days < 1 && offerTimeLeft.Hours >= 1)
			{
				if (lastTimeSpan.Hours != offerTimeLeft.Hours)
				{
					string suffix = Localisation.GetPluralSuffix(offerTimeLeft.Hours);
					timeText.text = Localisation.GetFormattedText("shop_offer_hours_left" + suffix, offerTimeLeft.Hours);
					lastTimeSpan = TimeSpan.FromHours(offerTimeLeft.Hours);
				}
			}
			else if (offerTimeLeft.Hours < 1 && offerTimeLeft.Minutes >= 1)
			{
				if (lastTimeSpan.Minutes != offerTimeLeft.Minutes)
				{
					string suffix = Localisation.GetPluralSuffix(offerTimeLeft.Minutes);
					timeText.text = Localisation.GetFormattedText("shop_offer_minutes_left" + suffix, offerTimeLeft.Minutes);
					lastTimeSpan = TimeSpan.FromMinutes(offerTimeLeft.Minutes);
				}
			}
			else if (offerTimeLeft.Minutes < 1 && offerTimeLeft.Seconds >= 1)
			{
				if (lastTimeSpan.Seconds != offerTimeLeft.Seconds)
				{
					string suffix = Localisation.GetPluralSuffix(offerTimeLeft.Seconds);
					timeText.text = Localisation.GetFormattedText("shop_offer_seconds_left" + suffix, offerTimeLeft.Seconds);
					// Here the full span is stored, so its Seconds tracks the countdown and the
					// text updates every second.
					lastTimeSpan = offerTimeLeft;
				}
			}
		}
	}
}
