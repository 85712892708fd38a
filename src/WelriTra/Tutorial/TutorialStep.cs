/*
 * Holds the settings of one tutorial step, set in the Inspector and read through properties. The
 * settings cover the completion condition and target button, the instruction text key and
 * character, finger placement and animation, background and blocking options, and a delay. Most
 * properties just return their field. TargetButton and FingerPosition work out their values on
 * each read. Complete holds runtime state, and a few properties have public setters as well.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra.Tutorial
{
	public class TutorialStep : MonoBehaviour
	{
		// Step completion target settings
		[Header("Completion target settings")]
		[SerializeField]
		private StepCompleteConditions _stepCompleteCondition;
		[SerializeField]
		private bool _hasTargetButton;
		/// <summary>
		/// Looked up in TutorialSceneReferences only when _hasTargetButton is true.
		/// </summary>
		[SerializeField]
		private ButtonName _buttonName;
		/// <summary>
		/// Not serialized, so it starts false each time the component is created.
		/// </summary>
		private bool _complete = false;

		// Text and character settings
		[Header("Instruction settings")]

		[Multiline]
		[SerializeField]
		private string _textKey;

		[SerializeField]
		private TutorialCharacter _character;

		// Finger and highlighter settings
		[Header("Finger settings")]
		[SerializeField]
		private bool _hasFinger;

		[SerializeField]
		private FingerAnim _fingerAnim;

		/// <summary>
		/// When true, the finger follows the target button instead of a TutorialHighlighter.
		/// </summary>
		[SerializeField]
		private bool _autoFinger;

		/// <summary>
		/// Local-space offset; FingerPosition converts it using this transform's rotation and
		/// scale.
		/// </summary>
		[SerializeField]
		private Vector2 _fingerOffset;

		// Background and display settings
		[Header("Option and style settings")]

		[SerializeField]
		private bool _showBackground;

		[SerializeField]
		private bool _showSpecialBackground;

		[SerializeField]
		private bool _showSpecialBackground2;

		[SerializeField]
		private bool _showSpecialBackground3;

		[SerializeField]
		private bool _interactable;	// determines if game canvas if blocked or not

		[SerializeField]
		private bool _blocking;		// determines if step has max priority or not

		[SerializeField]
		private bool _pauseGame;	// determines if game is paused or not during this step

		[SerializeField]
		private bool _hideCannon;

		[SerializeField]
		private bool _hideOnPointerDown;	// If a user can press the highlighted object to toggle opacity of tutorial overlay

		[SerializeField]
		private bool _showBackOnPointerUp;	// If a user has pressed the highlighted object, show the tutorial overlay again shortly after pointer releases

		[SerializeField]
		private bool _useDelayForStep = false;
		/// <summary>
		/// Returned by ShowBackDelay.
		/// </summary>
		[SerializeField]
		private float _delay = 2.5f;

		public string TextKey
		{
			get
			{
				return _textKey;
			}
		}

		public TutorialCharacter Character
		{
			get
			{
				return _character;
			}
			private set
			{
				_character = value;
			}
		}

		public bool HasCharacter
		{
			get
			{
				// A step has a character unless it is set to None.
				return _character != TutorialCharacter.None;
			}
		}

		public Vector2 FingerPosition
		{
			get
			{
				// TransformVector applies rotation and scale but not position, so the offset
				// becomes a world-space direction.
				Vector2 offset = transform.TransformVector(_fingerOffset);
				if (_autoFinger)
				{
					// With _autoFinger but no button found, the step's own position is returned
					// and the offset is dropped.
					return TargetButton != null ? (Vector2)TargetButton.transform.position + offset : (Vector2)transform.position;
				}
				else if (GetComponent<TutorialHighlighter>())
				{
					// Otherwise a TutorialHighlighter on this object supplies the base position.
					return (Vector2)GetComponent<TutorialHighlighter>().GetHighlightPosition() + offset;
				}
				else
				{
					// With neither, the result is the step's own position plus the offset.
					return (Vector2)transform.position + offset;
				}
			}
			set
			{
				// The setter moves the step object itself, and what the getter then returns
				// depends on which case above applies.
				transform.position = value;
			}
		}

		public bool HasFinger
		{
			get
			{
				return _hasFinger;
			}
			set
			{
				_hasFinger = value;
			}
		}

		public bool ShowBackground
		{
			get
			{
				return _showBackground;
			}
			private set
			{
				_showBackground = value;
			}
		}

		public bool ShowSpecialBackground
		{
			get
			{
				return _showSpecialBackground;
			}
			private set
			{
				_showSpecialBackground = value;
			}
		}

		public bool ShowSpecialBackground2
		{
			get
			{
				return _showSpecialBackground2;
			}
			private set
			{
				_showSpecialBackground2 = value;
			}
		}

		public bool ShowSpecialBackground3
		{
			get
			{
				return _showSpecialBackground3;
			}
			private set
			{
				_showSpecialBackground3 = value;
			}
		}

		public bool Interactable
		{
			get
			{
				return _interactable;
			}
			private set
			{
				_interactable = value;
			}
		}

		public bool Blocking
		{
			get
			{
				return _blocking;
			}
			private set
			{
				_blocking = value;
			}
		}

		public bool PauseGame
		{
			get
			{
				return _pauseGame;
			}
		}

        public StepCompleteConditions StepCompleteCondition
        {
			get
            {
				return _stepCompleteCondition;
            }
        }

		public bool HasTargetButton
		{
			get
			{
				return _hasTargetButton;
			}
		}

		public Selectable TargetButton
		{
			get
			{
				// Null whenever the step has no target button, so callers must check for it.
				if (!_hasTargetButton)
				{
					return null;
				}
				// Looked up again on each read, so it follows the scene's current references.
				return TutorialSceneReferences.GetButton(_buttonName);
			}
		}

		public ButtonName TargetButtonName
		{
			get
			{
				return _buttonName;
			}
		}

		public bool HideOnPointerDown
		{
			get
			{
				return _hideOnPointerDown;
			}
			set
			{
				_hideOnPointerDown = value;
			}
		}

		public bool ShowBackOnPointerUp
		{
			get
			{
				return _showBackOnPointerUp;
			}
			set
			{
				_showBackOnPointerUp = value;
			}
		}

		public float ShowBackDelay
		{
			get
			{
				return _delay;
			}
		}

		public FingerAnim FingerAnim
		{
			get
			{
				return _fingerAnim;
			}
		}

		public bool HideCannon
		{
			get
			{
				return _hideCannon;
			}
		}

		public bool UseDelay
        {
            get
            {
				return _useDelayForStep;
            }
        }

		public bool Complete
        {
            get
            {
				return _complete;
            }
            set
            {
				// A runtime flag only; it is not saved with the step.
				_complete = value;
            }
        }

	}
}
