/*
 * Runs the summon animation for one or more cards. ShowMultipleCards walks an enumerator one card
 * at a time, and ShowNextCard only advances when the rarity effect for the current card reports
 * completion. Each card is a clone of the inactive _card template. It flies from
 * _effectStartPosTransform to the template's recorded position, and older clones are pushed into a
 * horizontal queue. _cardPool holds every live clone and its current tween, which ShiftCards
 * replaces and Clear destroys. The show and hide events toggle the black-hole object and pause or
 * restore the tutorial popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SummonPopup : Popup,
    IShowEvent, IHideStartedEvent, IDisplayEvent 
{
    [SerializeField]
    private float _tweenSummonSmooth = 0.2f;

    [SerializeField]
    private float _tweenToQueueSmooth = 0.3f;

    [SerializeField]
    private float _delay = 0.2f;

    [SerializeField]
    private float _maxSpeed = 0.5f;

    [SerializeField]
    private float _offsetDistance = 1000f;

    [SerializeField]
    private RectTransform _card;
    
    [SerializeField]
    private AudioSource _sound;

    [SerializeField]
    private Transform _magicalBlackHole;

    [SerializeField]
    private RectTransform _effectStartPosTransform;
    
    [SerializeField]
    private RectTransform _cardQuedPosTransform;

    [SerializeField]
    private AnimationCurve _highlightCurve;
    
    [SerializeField]
    [Header("Rarity effects")]
    private ParticleSystem _rarityEffectRare;

    [SerializeField]
    private ParticleSystem _rarityEffectEpic;

    [SerializeField]
    private ParticleSystem _rarityEffectLegendary;

    [SerializeField]
    private AudioSource _rarityEffectSound; 

    [SerializeField]
    private float _rarityEffectBeforeDelay;

    [SerializeField]
    private float _rarityEffectAfterDelay;

    [SerializeField]
    private AudioClip[] _rarityFxSounds;

    [SerializeField]
    private float _rarityFxSoundDelay = 0.1f;

    private Vector3 _effectTargetPos;



            
    public override bool AllowClosing
    {
        get { return _allowClosing; }
        set { _allowClosing = value; }
    }

    /// <summary>
    /// Clones in summon order, paired with the tween currently moving each one; the template itself
    /// is never added.
    /// </summary>
    private List<AnimatedCard> _cardPool = new List<AnimatedCard>();

    void Start()
    {
        _card.gameObject.SetActive(false);
        // The template's own position becomes the landing spot for every summoned clone, so it
        // must be read before any ShowCard call.
        _effectTargetPos = _card.anchoredPosition3D;
    }
    
    public void ShowMultipleCards(IEnumerable<WelriTra.Data.PlayerCardLevel> cardLevels)
    {
        Clear();
        // The enumerator is consumed lazily across delayed callbacks, so the sequence is not
        // materialised up front.
        ShowNextCard(cardLevels.GetEnumerator());
    }
    
    private void ShowNextCard(IEnumerator<WelriTra.Data.PlayerCardLevel> enumerator)
    {
        if (enumerator.MoveNext())
        {
            // Existing cards move into the queue before the next card appears, leaving the landing
            // spot free.
            ShiftCards();

            this.ExecuteAfterDelay(() => 
            {
                ShowCard(enumerator.Current, () => 
                {
                    ShowNextCard(enumerator);
                });

            }, _delay, true);
        }
    }
    
    public void ShowCard(WelriTra.Data.PlayerCardLevel cardLevel, Action finishedCallback = null)
    {
        _card.gameObject.SetActive(false);
        // The template stays inactive and only the instantiated copy is shown and animated.
        RectTransform cardToDisplay = Instantiate<RectTransform>(_card);
        cardToDisplay.SetParent(_card.parent, false);
        cardToDisplay.gameObject.SetActive(true);
        cardToDisplay.anchoredPosition3D = _effectStartPosTransform.anchoredPosition3D;
        cardToDisplay.GetComponent<WelriTra.CardInfoPanel>().UpdateForCard(cardLevel);

        var anim = new AnimatedCard { card = cardToDisplay };
        _cardPool.Add(anim);

        anim.tween = SummonCardTween.StartNew(this, cardToDisplay, _effectTargetPos, 
            _tweenSummonSmooth, _highlightCurve, _maxSpeed, realTime: true, callback: () => {});

        // Returning here skips PlayRarityFX, so finishedCallback is never called and a
        // ShowNextCard chain ends at this card.
        if (cardLevel.CardLevel == null)
        {
            Debug.LogError("Card Level is null, WTF??");
            return;
        }
        
        PlayRarityFX(cardLevel.CardLevel.Rarity, () =>
        {
            if (finishedCallback != null)
            {
                finishedCallback();
            }
        });

        _sound.Play();
    }
    
    private void ShiftCards()
    {
        // Start at _cardPool.Count and tween all pre-existing positions
        for (int i = 0; i < _cardPool.Count; i++)
        {
            Vector3 pos = GetQeuePosition(_cardPool.Count - 1 - i);
            // The running tween is wrapped up before its slot is overwritten, so two tweens never
            // drive the same card.
            _cardPool[i].tween.SafeWrapToEnd();
            _cardPool[i].tween = SmoothDampWithRotationTween.StartNew(this, _cardPool[i].card, pos,
                _tweenToQueueSmooth, _cardQuedPosTransform.rotation, float.PositiveInfinity, realTime: true, 
                callback: () => {});
        }
    }
    
    public void Clear()
    {
        _cardPool.ForEach(c =>
        {
            Destroy(c.card.gameObject);
        });

        _cardPool.Clear();
    }

    private class AnimatedCard
    {
        public RectTransform card;
        public TweenAnimation tween;
    }


    private Vector3 GetQeuePosition(int offset)
    {
        return _cardQuedPosTransform.localPosition + (new Vector3(_offsetDistance, 0f, 0f) * offset);
    }

    private void PlayRarityFX(WelriTra.Data.CardRarity rarity, Action finished)
    {
        ParticleSystem fx = null;
        // Any rarity other than Rare, Epic or Legendary leaves fx null, and PlayParticleSystem
        // then completes at once.
        switch (rarity)
        {
            case WelriTra.Data.CardRarity.Rare:
                fx = _rarityEffectRare;
                break;
            case WelriTra.Data.CardRarity.Epic:
                fx = _rarityEffectEpic;
                break;
            case WelriTra.Data.CardRarity.Legendary:
                fx = _rarityEffectLegendary;
                break;
        }
        
        this.ExecuteAfterDelay(() => {
            AudioClip audioClip = GetAudioClipForRaritly(rarity);
            // The finish waits for half the clip. For example, a 2 s clip with
            // _rarityEffectAfterDelay 0.5 fires finished 1.5 s after the particles end.
            float soundDuration = audioClip != null ? audioClip.length * 0.5f : 0f;
            PlayParticleSystem(fx, () =>
            {
                this.ExecuteAfterDelay(finished, soundDuration + _rarityEffectAfterDelay, false);
            });

            // The sound plays on its own timer, in parallel with the particles, and does not gate
            // the finished callback.
            if (audioClip != null)
            {
                this.ExecuteAfterDelay(() =>
                {
                    _rarityEffectSound.PlayOneShot(audioClip);

                }, _rarityFxSoundDelay, false);
            }
        }, _rarityEffectBeforeDelay, true);
    }


    private void PlayParticleSystem(ParticleSystem system, Action finished)
    {
        if (system != null)
        {
            system.gameObject.SetActive(true);
            system.Play(true);
            // Completion is timed from main.duration, not from the particles actually dying out.
            this.ExecuteAfterDelay(finished, system.main.duration, false);
        }
        else
        {
            finished();
        }
    }

    private AudioClip GetAudioClipForRaritly(WelriTra.Data.CardRarity rarity)
    {
        // The clip is chosen by the enum's integer value, so _rarityFxSounds must follow the enum
        // order; an out-of-range value yields no sound and a zero wait.
        int index = (int)rarity;
        if (index < 0 || index >= _rarityFxSounds.Length)
        {
            return null;
        }

        return _rarityFxSounds[index];
    }

    void IShowEvent.Show()
    {
        _card.gameObject.SetActive(false);
        _magicalBlackHole.gameObject.SetActive(true);

        // Clear any tutorial popups
        if (FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>() != null)
        {
            // FindObjectOfType searches the scene; the null check avoids calling Clear when no
            // TutorialPlayer exists.
            FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>().Clear(true);
        }
    }

    void IHideStartedEvent.HideStarted()
    {
        _magicalBlackHole.gameObject.SetActive(false);

        // Restore last tutorial popup
        if (FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>() != null)
        {
            FindObjectOfType<WelriTra.Tutorial.TutorialPlayer>().ShowAsLastState();
        }
    }
}
