/*
 * Runs tutorial sequences. PlaySequence collects the active TutorialStep children of a transform
 * into _stepsToPlay, and PlayCurrentStep shows each one by toggling the background groups,
 * character images, speech bubbles and finger. Next calls SetDown on the outgoing step's action,
 * restores highlighted renderers and advances the index; past the last step it unpauses the game,
 * clears the overlay and notifies TutorialManager. Clear hides the overlay after snapshotting its
 * visibility into lastState, and ShowAsLastState replays that snapshot later if the same step is
 * still incomplete. The cannon-blocking and pause flags report the current step's settings only
 * while the step is not hidden.
 */
using System.Collections;
using System.Collections.Generic;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra.Tutorial
{
    public class TutorialPlayer : MonoBehaviour
    {
        [Header("Characters")]
        [SerializeField]
        private RectTransform _charactersRoot;
        [SerializeField]
        private Image _obeySerious;
        [SerializeField]
        private Image _obeySmile;
        [SerializeField]
        private Image _damselSerious;
        [SerializeField]
        private Image _damselSmile;
        [SerializeField]
        private Image _damselSmileFlipped;
        [SerializeField]
        private Image _damselSeriousFlipped;
        [SerializeField]
        private Image _obeySeriousFlipped;

        [Header("Text boxes")]
        [SerializeField]
        private RectTransform _speechBubble;
        [SerializeField]
        private Text _speechBubbleText;
        [SerializeField]
        private RectTransform _squareSpeechBubble;

        [Header("Backgrounds")]
        [SerializeField]
        private CanvasGroup _backgroundGroup;
        [SerializeField]
        private float _backgroundFadeDuration = 0.2f;
        [SerializeField]
        private CanvasGroup _specialBackgroundGroup;
        [SerializeField]
        private CanvasGroup _specialBackgroundGroup2;
        [SerializeField]
        private CanvasGroup _specialBackgroundGroup3;

        [Header("Finger stuff")]
        [SerializeField]
        private RectTransform _finger;
        [SerializeField]
        private RectTransform _fingerShadow;
        [SerializeField]
        private Animator _fingerAnimator;

        [SerializeField]
        private TutorialStep[] _stepsToPlay;

        private FadeGroupTween _fadeBackgroundTween;
        /// <summary>
        /// Visibility snapshot written by StoreCurrentState and replayed by ShowAsLastState. Each
        /// index maps to one element, and index 10 records whether the background alpha was
        /// nonzero.
        /// </summary>
        private bool[] lastState = new bool[14];

        /// <summary>
        /// Set by StoreCurrentState and cleared by PlayStep and ShowAsLastState. While it is true,
        /// Clear does nothing, so a second Clear cannot overwrite the stored snapshot with the
        /// already-hidden state. It also forces IsBlockingCannon and IsPausingGame to false.
        /// </summary>
        private bool stepHidden;

        /// <summary>
        /// Renderers moved onto the highlight sorting layer, each stored with the layer ID it had
        /// before, so that ClearHighlight can put it back.
        /// </summary>
        protected List<HighlightedRenderer> _highlightedRenderers = new List<HighlightedRenderer>();

        protected class HighlightedRenderer
        {
            public Renderer renderer;
            public int originalSortingLayer;
        }

        public Transform Finger { get { return _finger; } }
        /// <summary>
        /// Returns null once the index has run past the end of the sequence, or when the current
        /// slot is null.
        /// </summary>
        public Selectable CurrentButtonTarget
        {
            get
            {
                if (_currentStepIdx >= _stepsToPlay.Length) return null;
                var step = _stepsToPlay[_currentStepIdx];
                return step != null ? step.TargetButton : null;
            }
        }

        /// <summary>
        /// Returns null past the last step. Several checks below rely on this as the
        /// end-of-sequence signal.
        /// </summary>
        public TutorialStep CurrentStep { get { return _currentStepIdx < _stepsToPlay.Length ? _stepsToPlay[_currentStepIdx] : null; } }

        /// <summary>
        /// Sorting layer name; SortingLayer.NameToID turns it into the ID assigned to highlighted
        /// renderers.
        /// </summary>
        private const string _highlightedLayer = "Tutorial-Highlighted Objects";

        public void HighlightObjects(Renderer[] renderers)
        {
            foreach (var renderer in renderers)
            {
                HighlightObject(renderer);
            }
        }

        public void HighlightObject(Renderer renderer)
        {
            // The original layer is captured before it is overwritten on the next line. Reversing
            // the two would record the highlight layer as the one to restore.
            _highlightedRenderers.Add(new HighlightedRenderer() { renderer = renderer, originalSortingLayer = renderer.sortingLayerID });
            Debug.LogFormat("Setting {0} renderer to {1} layer.", renderer, SortingLayer.NameToID(_highlightedLayer));
            renderer.sortingLayerID = SortingLayer.NameToID(_highlightedLayer);
        }

        /// <summary>
        /// Puts every recorded renderer back on its original layer. Entries whose renderer has
        /// since been destroyed are skipped by the null check.
        /// </summary>
        public void ClearHighlight()
        {
            foreach (var item in _highlightedRenderers)
            {
                if (item.renderer != null) item.renderer.sortingLayerID = item.originalSortingLayer;
            }
        }

        /// <summary>
        /// False when there is no current step or when the overlay is hidden by a pointer press or
        /// Clear. Otherwise it mirrors the step's HideCannon flag.
        /// </summary>
        public bool IsBlockingCannon { get { return CurrentStep != null && !stepHidden ? CurrentStep.HideCannon : false; } }

        public bool IsPausingGame { get { return CurrentStep != null && !stepHidden ? CurrentStep.PauseGame : false; } }

        private void Start()
        {
            // With no steps assigned in the inspector, the overlay is hidden at startup.
            if (_stepsToPlay.Length == 0) Clear();
        }

        /// <summary>
        /// The outgoing step's action is torn down and its highlights are restored before the index
        /// moves. A DefaultClick step is marked Complete, so later completion checks see it as
        /// finished. After the increment, PlayCurrentStep either shows the next step or finishes
        /// the sequence.
        /// </summary>
        public void Next()
        {
            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx] != null && _stepsToPlay[_currentStepIdx].GetComponent<TutorialStepAction>())
            {
                _stepsToPlay[_currentStepIdx].GetComponent<TutorialStepAction>().SetDown();
            }

            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx] != null && _stepsToPlay[_currentStepIdx].StepCompleteCondition == StepCompleteConditions.DefaultClick)
            {
                _stepsToPlay[_currentStepIdx].Complete = true;
            }
            ClearHighlight();
            _currentStepIdx++;
            PlayCurrentStep();
        }

        /// <summary>
        /// Subscribed by PlayStep for AllEnemiesDead steps. It advances only if the current step
        /// still waits on that condition, then unsubscribes, so each subscription fires at most
        /// once.
        /// </summary>
        void OnEnemiesDead()
        {
            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx].StepCompleteCondition == StepCompleteConditions.AllEnemiesDead)
            {
                Next();
            }

            GameEvents.WaveWon -= OnEnemiesDead;
        }

        public void OnPointerDown()
        {
            // For steps flagged HideOnPointerDown, a press hides the overlay and stores its state.
            // Clear runs before Next, so a DefaultClick step is hidden first and then advanced.
            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx] != null && _stepsToPlay[_currentStepIdx].HideOnPointerDown)
            {
                Clear();

                if (_stepsToPlay[_currentStepIdx].StepCompleteCondition == StepCompleteConditions.DefaultClick) Next();
            }
        }

        public void OnPointerUp()
        {
            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx] != null && _stepsToPlay[_currentStepIdx].ShowBackOnPointerUp)
            {
                // The restore is delayed by the step's ShowBackDelay and runs only if nothing has
                // moved the tutorial on in the meantime.
                StartCoroutine(ShowLastStateWithDelay(_stepsToPlay[_currentStepIdx].ShowBackDelay));
            }
        }

        public IEnumerator ShowLastStateWithDelay(float time)
        {
            // The step is captured before the wait. Once the delay ends, the snapshot is restored
            // only if the same step is still current and not complete, so a press that advanced
            // the tutorial cancels the restore.
            var step = CurrentStep;
            yield return new WaitForSeconds(time);
            if (CurrentStep == step && _currentStepIdx < _stepsToPlay.Length && !StepIsComplete()) ShowAsLastState();
        }

        /// <summary>
        /// Started by PlayCurrentStep for steps with UseDelay, which reuses the step's
        /// ShowBackDelay as the wait. The step is skipped if it completed during the wait.
        /// </summary>
        public IEnumerator PlayStepWithDelay(float time)
        {
            yield return new WaitForSeconds(time);
            if (_currentStepIdx < _stepsToPlay.Length && !StepIsComplete()) PlayStep(_stepsToPlay[_currentStepIdx]);
        }

        /// <summary>
        /// There are three outcomes: a delayed play, an immediate play, or, once the index reaches
        /// the array length, the end of the sequence. The end case unpauses the game, hides
        /// everything, and expects a TutorialManager to exist in the scene.
        /// </summary>
        private void PlayCurrentStep()
        {
            if (_currentStepIdx < _stepsToPlay.Length && _stepsToPlay[_currentStepIdx].UseDelay) StartCoroutine(PlayStepWithDelay(_stepsToPlay[_currentStepIdx].ShowBackDelay));
            else if (_currentStepIdx < _stepsToPlay.Length) PlayStep(_stepsToPlay[_currentStepIdx]);
            else
            {
                if (Game.Instance != null) Game.Instance.UnpauseGame();
                Clear();
                FindObjectOfType<TutorialManager>().OnSequenceFinished();
                
            }
        }

        private int _currentStepIdx;

        public void PlaySequence(Transform sequence)
        {
            // Hides and snapshots any overlay left from a previous sequence before anything is
            // checked. The early returns below then leave the old _stepsToPlay and index in place.
            Clear();
                        
            if (sequence == null)
            {
                Debug.LogError("Tutorial sequence not found!");
                return;
            }
            if (!sequence.gameObject.activeSelf)
            {
                Debug.LogWarningFormat("Tutorial sequence \"{0}\" disabled.", sequence.name);
                return;
            }

            List<TutorialStep> contents = new List<TutorialStep>();
            // Example: children A (active step), B (no TutorialStep) and C (disabled step) give
            // _stepsToPlay = [A]. B is ignored silently and C logs a warning. Order follows the
            // child order.
            for (int i = 0; i < sequence.childCount; i++) {
                var step = sequence.GetChild(i).GetComponent<TutorialStep>();
                if (step != null) {
                    if (step.isActiveAndEnabled) {
                        contents.Add(step);
                    }
                    else {
                        Debug.LogWarningFormat("Step \"{0}\" in tutorial sequence \"{1}\" is disabled. Skipping", sequence.name, step.name);
                    }
                }
            }

            if (contents.Count == 0) {
                Debug.LogWarningFormat("Tutorial sequence \"{0}\" empty!", sequence.name);
                return;
            }

            Debug.LogFormat("Starting tutorial sequence: \"{0}\".", sequence.name);

            _currentStepIdx = 0;
            _stepsToPlay = contents.ToArray();

            PlayCurrentStep();
        }

        /// <summary>
        /// Applies one step's presentation. For a null step, the player's own GameObject is
        /// deactivated and nothing else runs. The step's action Setup runs before any visuals are
        /// set.
        /// </summary>
        private void PlayStep(TutorialStep step)
        {
            stepHidden = false;
            gameObject.SetActive(step != null);

            if (step != null)
            {
                var action = step.GetComponent<TutorialStepAction>();
                if (action) action.Setup();

                // Each special background is shown or hidden per step. When shown, it only takes
                // raycasts and input if the step is Interactable.
                if (step.ShowSpecialBackground)
                {                
                    _specialBackgroundGroup.gameObject.SetActive(true);
                    _specialBackgroundGroup.blocksRaycasts = step.Interactable;
                    _specialBackgroundGroup.interactable = step.Interactable;
                    
                }
                else
                {
                    _specialBackgroundGroup.gameObject.SetActive(false);
                }
                if (step.ShowSpecialBackground2)
                {
                    _specialBackgroundGroup2.gameObject.SetActive(true);
                    _specialBackgroundGroup2.blocksRaycasts = step.Interactable;
                    _specialBackgroundGroup2.interactable = step.Interactable;
                }
                else
                {
                    _specialBackgroundGroup2.gameObject.SetActive(false);
                }
                if (step.ShowSpecialBackground3)
                {
                    _specialBackgroundGroup3.gameObject.SetActive(true);
                    _specialBackgroundGroup3.blocksRaycasts = step.Interactable;
                    _specialBackgroundGroup3.interactable = step.Interactable;
                }
                else
                {
                    _specialBackgroundGroup3.gameObject.SetActive(false);
                }
                _fadeBackgroundTween = AlphaAnim(_fadeBackgroundTween, _backgroundGroup, step.ShowBackground, _backgroundFadeDuration);
                // A Blocking step swallows raycasts through the background even when it is not
                // Interactable, which stops clicks reaching the game below.
                _backgroundGroup.blocksRaycasts = step.Interactable || step.Blocking;
                _backgroundGroup.interactable = step.Interactable;
                // The square bubble is turned off here and switched back on further down only when
                // needed.
                _charactersRoot.gameObject.SetActive(step.HasCharacter);
                
                _squareSpeechBubble.gameObject.SetActive(false);

                // Pause state is set on every step, so a non-pausing step unpauses a game paused
                // by the previous step.
                if (Game.Instance != null)
                {
                    if (step.PauseGame) Game.Instance.PauseGame();
                    else Game.Instance.UnpauseGame();
                }

                string stepText = Localisation.GetFormattedText(step.TextKey);

                if (step.HasCharacter)
                {
                    // Only the image whose enum value matches the step's Character is left active.
                    // Each comparison switches the other images off.
                    _obeySerious.gameObject.SetActive(step.Character == TutorialCharacter.ObeySerious);
                    _obeySmile.gameObject.SetActive(step.Character == TutorialCharacter.ObeySmile);
                    _damselSmileFlipped.gameObject.SetActive(step.Character == TutorialCharacter.DamselSmileFlipped);
                    _damselSeriousFlipped.gameObject.SetActive(step.Character == TutorialCharacter.DamselSeriousFlipped);
                    _damselSerious.gameObject.SetActive(step.Character == TutorialCharacter.DamselSerious);
                    _damselSmile.gameObject.SetActive(step.Character == TutorialCharacter.DamselSmile);
                    _obeySeriousFlipped.gameObject.SetActive(step.Character == TutorialCharacter.ObeySeriousFlipped);

                    Vector3 txtPos = _speechBubbleText.transform.localPosition;
                    // For DamselSmile, DamselSerious and ObeySeriousFlipped, the bubble is
                    // mirrored with x scale -1 and the text is moved to local x 20. Every other
                    // character gets scale 1 and x -15. Only the x coordinate of the text's
                    // position changes.
                    if (step.Character == TutorialCharacter.DamselSmile || step.Character == TutorialCharacter.DamselSerious || step.Character == TutorialCharacter.ObeySeriousFlipped)
                    {
                        _speechBubble.transform.localScale = new Vector3(-1, 1, 1);
                        txtPos.x = 20;
                        _speechBubbleText.transform.localPosition = txtPos;
                    }
                    else
                    {
                        _speechBubble.transform.localScale = new Vector3(1, 1, 1);
                        txtPos.x = -15;
                        _speechBubbleText.transform.localPosition = txtPos;
                    }
                    
                    _speechBubbleText.text = stepText;
                }
                else if (!string.IsNullOrEmpty(step.TextKey) && step.GetComponent<TutorialCardDetails>() == null)
                {
                    _squareSpeechBubble.gameObject.SetActive(true);
                    _squareSpeechBubble.GetComponentInChildren<Text>().text = stepText;
                }

                if (step.HasFinger)
                {
                    _fingerShadow.gameObject.SetActive(true);
                    // FingerPosition is applied as a world position. The animator state played is
                    // the enum member's name from ToString.
                    _finger.transform.position = step.FingerPosition;
                    _fingerAnimator.Play(step.FingerAnim.ToString());
                    _fingerShadow.GetComponent<ScaleAnimation>().Play();
                }
                else
                {
                    _fingerShadow.gameObject.SetActive(false);
                }

                // Each play of an AllEnemiesDead step adds one handler, which OnEnemiesDead
                // removes after its first call.
                if (step.StepCompleteCondition == StepCompleteConditions.AllEnemiesDead) GameEvents.WaveWon += OnEnemiesDead;
            }
        }

        /// <summary>
        /// clear=true hides every element, and clear=false shows all of them. Either way,
        /// StoreCurrentState snapshots the current visibility first and sets stepHidden, so nothing
        /// happens if the overlay is already hidden.
        /// </summary>
        public void Clear(bool clear = true)
        {
            if (!stepHidden)
            {
                bool show = !clear;

                StoreCurrentState();

                _fadeBackgroundTween = AlphaAnim(_fadeBackgroundTween, _backgroundGroup, show, _backgroundFadeDuration);
                _backgroundGroup.blocksRaycasts = show;
                _backgroundGroup.interactable = show;
                _obeySerious.gameObject.SetActive(show);
                _obeySmile.gameObject.SetActive(show);
                _damselSerious.gameObject.SetActive(show);
                _damselSmile.gameObject.SetActive(show);
                _charactersRoot.gameObject.SetActive(show);

                _squareSpeechBubble.gameObject.SetActive(show);

                // The finger is reset to its Idle state and released through TutorialFinger.OnUp,
                // which expects a TutorialFinger in the finger's children.
                _fingerAnimator.Play("Idle");
                _finger.GetComponentInChildren<TutorialFinger>().OnUp();

                _fingerShadow.gameObject.SetActive(show);

                _specialBackgroundGroup.gameObject.SetActive(show);
                _specialBackgroundGroup2.gameObject.SetActive(show);
                _specialBackgroundGroup3.gameObject.SetActive(show);
                ClearHighlight();
            }
        }

        /// <summary>
        /// Uses activeInHierarchy, so an element whose parent is inactive is stored as hidden.
        /// Ending by setting stepHidden is what turns Clear and the flag properties off.
        /// </summary>
        private void StoreCurrentState()
        {
            lastState[0] = _backgroundGroup.blocksRaycasts;
            lastState[1] = _backgroundGroup.interactable;
            lastState[2] = _obeySerious.gameObject.activeInHierarchy;
            lastState[3] = _obeySmile.gameObject.activeInHierarchy;
            lastState[4] = _damselSerious.gameObject.activeInHierarchy;
            lastState[5] = _damselSmile.gameObject.activeInHierarchy;
            lastState[6] = _charactersRoot.gameObject.activeInHierarchy;
            lastState[8] = _squareSpeechBubble.gameObject.activeInHierarchy;
            lastState[9] = _fingerShadow.gameObject.activeInHierarchy;
            // Any nonzero alpha, including partway through a fade, counts as shown.
            lastState[10] = !(_backgroundGroup.alpha == 0);
            lastState[11] = _specialBackgroundGroup.gameObject.activeInHierarchy;
            lastState[12] = _specialBackgroundGroup2.gameObject.activeInHierarchy;
            lastState[13] = _specialBackgroundGroup3.gameObject.activeInHierarchy;
            stepHidden = true;
        }

        public void ShowAsLastState()
        {
            // The snapshot is restored only while the tutorial is active and the current step is
            // unfinished, so a press on a completed step leaves the overlay hidden.
            if (CurrentStep != null && !CurrentStep.Complete && TutorialManager.IsTutorialActive)
            {
                // This overload does not abort or store _fadeBackgroundTween, so a fade started
                // earlier is not cancelled by this restore.
                AlphaAnim(_backgroundGroup, lastState[10], _backgroundFadeDuration);
                _backgroundGroup.blocksRaycasts = lastState[0];
                _backgroundGroup.interactable = lastState[1];
                _obeySerious.gameObject.SetActive(lastState[2]);
                _obeySmile.gameObject.SetActive(lastState[3]);
                _damselSerious.gameObject.SetActive(lastState[4]);
                _damselSmile.gameObject.SetActive(lastState[5]);
                _charactersRoot.gameObject.SetActive(lastState[6]);
                _squareSpeechBubble.gameObject.SetActive(lastState[8]);
                _fingerShadow.gameObject.SetActive(lastState[9]);
                _specialBackgroundGroup.gameObject.SetActive(lastState[11]);
                _specialBackgroundGroup2.gameObject.SetActive(lastState[12]);
                _specialBackgroundGroup3.gameObject.SetActive(lastState[13]);
                
                if (CurrentStep.HasFinger)
                {
                    _fingerAnimator.Play(CurrentStep.FingerAnim.ToString());
                }
                
                // The step action's Setup runs again on every restore, as well as when the step
                // first plays.
                var action = CurrentStep.GetComponent<TutorialStepAction>();
                if (action) action.Setup();

                stepHidden = false;
            }
        }

        /// <summary>
        /// Requires the current index to be within bounds. For AllEnemiesDead it recomputes
        /// Complete from the living enemy count, so two enemies alive gives false. DefaultClick
        /// returns the stored flag, and any other condition counts as complete, which prevents
        /// delayed plays and restores.
        /// </summary>
        private bool StepIsComplete()
        {
            switch (_stepsToPlay[_currentStepIdx].StepCompleteCondition)
            {
                case StepCompleteConditions.AllEnemiesDead:
                    {
                        _stepsToPlay[_currentStepIdx].Complete = Game.Instance.LivingEnemies.Length == 0;
                        break;
                    }
                case StepCompleteConditions.DefaultClick:
                    break;
                default:
                    return true;
            }
            return _stepsToPlay[_currentStepIdx].Complete;
        }

        /// <summary>
        /// The previous tween is aborted before the target check. If alpha is already at the
        /// target, null is returned and the caller's field is cleared. Otherwise a linear curve
        /// runs from the current alpha to the target: hiding from 0.4 gives 0.4 to 0 over the
        /// duration. The start is read from group, but _backgroundGroup is always the one faded;
        /// every caller passes _backgroundGroup.
        /// </summary>
        private FadeGroupTween AlphaAnim(FadeGroupTween tween, CanvasGroup group, bool show, float duration, System.Action callback = null)
        {
            tween.SafeAbort();
            float endAlpha = show ? 1f : 0f;
            float startAlpha = group.alpha;
            if (startAlpha == endAlpha)
                return null;

            return FadeGroupTween.StartNewLazy(tween, this, _backgroundGroup,
                AnimationCurve.Linear(0, group.alpha, 1, endAlpha), duration, callback);
        }

        /// <summary>
        /// The same fade without aborting an earlier tween, using StartNew instead of reusing one.
        /// </summary>
        private FadeGroupTween AlphaAnim(CanvasGroup group, bool show, float duration, System.Action callback = null)
        {
            float endAlpha = show ? 1f : 0f;
            float startAlpha = group.alpha;
            if (startAlpha == endAlpha)
                return null;
            return FadeGroupTween.StartNew(this, _backgroundGroup,
                AnimationCurve.Linear(0, group.alpha, 1, endAlpha), duration, callback);
        }

        /// <summary>
        /// Lerp from black to white at 0.664 gives an opaque grey of 0.664 per channel, applied to
        /// both the image and the label. The button must have a child Text.
        /// </summary>
        private void GreyOutButton(ButtonName name)
        {
            Selectable button = TutorialSceneReferences.GetButton(name);
            if (button == null) return;
            button.interactable = false;
            button.image.color = Color.Lerp(Color.black, Color.white, 0.664f);
            Text text = button.GetComponentInChildren<Text>();
            text.color = Color.Lerp(Color.black, Color.white, 0.664f);
        }

        /// <summary>
        /// Lerp at 1 is plain white, which undoes the grey and makes the button interactable again.
        /// </summary>
        private void UnGreyOutButton(ButtonName name)
        {
            Selectable button = TutorialSceneReferences.GetButton(name);
            if (button == null) return;
            button.interactable = true;
            button.image.color = Color.Lerp(Color.black, Color.white, 1f);
            Text text = button.GetComponentInChildren<Text>();
            text.color = Color.Lerp(Color.black, Color.white, 1f);
        }
    }
}
