/*
 * Plays a two-card fusion: the card is cloned and both copies are placed at two marker positions.
 * A highlight on the shared material then ramps up, both cards slide to their midpoint, and the
 * caller's callback runs. RevealFusedCard then removes the clone, fades the highlight out, slides
 * the card back to the position recorded in Start, and plays particles. Fuse must come before
 * RevealFusedCard, because the reveal destroys the clone that StartAnimation creates.
 */
using System;
using System.Collections;
using Tools;
using UnityEngine;

public class FusionAnimation : MonoBehaviour, IShowEvent, IDisplayEvent
{
	private void Start()
	{
		// Home position for the reveal slide, taken once before any fusion moves the card.
		this._startLocalPos = this._card.anchoredPosition3D;
	}

	public void PlayFuseAnimDebug()
	{
		this.Fuse(delegate
		{
			this.RevealFusedCard(null);
		});
	}

	public void Fuse(FusionAnimation.OnFinished callback)
	{
		this.finishedCallback = callback;
		this.ExecuteAfterDelay(delegate()
		{
			this._fusionSound.Play();
		}, this._soundDelay, true);
		this.StartAnimation();
	}

	public void RevealFusedCard(Action callback)
	{
		UnityEngine.Object.Destroy(this._secondCard.gameObject);
		// The callback passed in runs when the highlight-out routine completes, about one second
		// later, not when the slide back ends.
		this._highlightOutRoutine = new CoroutineHandler(this, this.HighlightOut(), callback, "unamed routine").Start();
		this._reavealFusedCardTween = SmoothDampTween.StartNew(this, this._card, this._startLocalPos, this._revealSmoothTime, float.PositiveInfinity, true, null);
		this.ExecuteAfterDelay(delegate()
		{
			this._fusionParticles.Play();
		}, this._particlesDelay, true);
	}

	public void SkipAnimation()
	{
		MonoBehaviour.print("Skip");
		this._highlightRoutine.SafeSetDebugName("_highlightRoutine");
		this._highlightOutRoutine.SafeSetDebugName("_highlightOutRoutine");
	}

	private void StartAnimation()
	{
		// A clone left from an earlier run is destroyed, so only one second card exists.
		if (this._secondCard != null)
		{
			UnityEngine.Object.Destroy(this._secondCard.gameObject);
		}
		this._secondCard = UnityEngine.Object.Instantiate<RectTransform>(this._card, this._card.parent);
		this._card.anchoredPosition3D = this._cardPos1.anchoredPosition3D;
		this._secondCard.anchoredPosition3D = this._cardPos2.anchoredPosition3D;
		// Midpoint of the two markers: for example, (-200,0,0) and (200,0,0) meet at (0,0,0).
		Vector3 targetLocalPos = (this._card.anchoredPosition3D + this._secondCard.anchoredPosition3D) * 0.5f;
		// Both slides start only after the highlight routine ends, and only the right card's tween
		// carries the finish callback.
		this._highlightRoutine = new CoroutineHandler(this, this.Highlight(), delegate()
		{
			this._leftCardTween = SmoothDampTween.StartNew(this, this._card, targetLocalPos, this._fusionSmoothTime, float.PositiveInfinity, true, null);
			this._rightCardTween = SmoothDampTween.StartNew(this, this._secondCard, targetLocalPos, this._fusionSmoothTime, float.PositiveInfinity, true, delegate
			{
				if (this.finishedCallback != null)
				{
					this.finishedCallback();
				}
			});
		}, "unamed routine").Start();
	}

	private IEnumerator Highlight()
	{
		float amount = 0f;
		while (amount < 1f)
		{
			// Rises by one unit per second of Time.deltaTime, so at normal time scale the ramp
			// lasts about one second whatever the frame rate.
			amount = Mathf.MoveTowards(amount, 1f, 1f * Time.deltaTime);
			// The property is set on the material asset itself, so every graphic using that
			// material changes with it.
			this._sharedMaterial.SetFloat("_HighlightAmount", amount);
			yield return null;
		}
	}

	private IEnumerator HighlightOut()
	{
		float amount = 1f;
		while (amount > 0f)
		{
			amount = Mathf.MoveTowards(amount, 0f, 1f * Time.deltaTime);
			this._sharedMaterial.SetFloat("_HighlightAmount", amount);
			yield return null;
		}
	}

	void IShowEvent.Show()
	{
		// Hides a clone left over from an earlier fusion when the screen is shown again.
		if (this._secondCard != null)
		{
			this._secondCard.gameObject.SetActive(false);
		}
	}

	private FusionAnimation.OnFinished finishedCallback;

	[SerializeField]
	private RectTransform _card;

	[SerializeField]
	private RectTransform _cardPos1;

	[SerializeField]
	private RectTransform _cardPos2;

	[SerializeField]
	private Material _sharedMaterial;

	[SerializeField]
	private AudioSource _fusionSound;

	[SerializeField]
	private ParticleSystem _fusionParticles;

	[SerializeField]
	private float _fusionSmoothTime = 0.3f;

	[SerializeField]
	private float _revealSmoothTime = 0.7f;

	[SerializeField]
	private float _soundDelay = 0.2f;

	[SerializeField]
	private float _particlesDelay = 0.2f;

	private Vector3 _startLocalPos;

	private RectTransform _secondCard;

	private CoroutineHandler _highlightRoutine;

	private CoroutineHandler _highlightOutRoutine;

	private SmoothDampTween _leftCardTween;

	private SmoothDampTween _rightCardTween;

	private SmoothDampTween _reavealFusedCardTween;

	public delegate void OnFinished();
}
