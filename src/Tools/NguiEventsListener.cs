using UnityEngine;

namespace Tools
{
	/**
	 * Mirrors most of the concepts from NGUI's UIButton script, whilst giving artists and level designers more flexibility and control over the
	 * event selection.
	 */
	public class NguiEventsListener : MonoBehaviour
	{
		// Mirrors NGUI's OnHover event activation. Provides the isOver value that NGUI's event normally provides, since UnityEvents
		// don't provide event passing.
		public UnityEventWithBool OnHovered;

		// Mirrors NGUI's OnPress event activation. Provides the isDown value that NGUI's event normally provides, since UnityEvents don't
		// provide event passing.
		public UnityEventWithBool OnPressed;

		// Mirrors NGUI's OnSelect event activation. Provides the selected value that NGUI's event normally provides, since UnityEvents don't
		// provide event passing.
		public UnityEventWithBool OnSelected;

		// Mirrors NGUI's OnClick event activation.
		public UnityEngine.Events.UnityEvent OnClicked;

		// Mirrors NGUI's OnDoubleClick event activation.
		public UnityEngine.Events.UnityEvent OnDoubleClicked;

		// Mirrors NGUI's OnDragStart event activation.
		public UnityEngine.Events.UnityEvent OnDragStarted;

		// Mirrors NGUI's OnDrag event activation. Provides the delta value that NGUI's event normally provides, since UnityEvents don't provide
		// event passing.
		public UnityEventWithVector2 OnDragged;

		// Mirrors NGUI's OnDragOver event activation. Provides the draggedObject value that NGUI's event normally provides, since UnityEvents
		// don't provide event passing.
		public UnityEventWithGameObject OnDraggedOver;

		// Mirrors NGUI's OnDragOut event activation. Provides the draggedObject value that NGUI's event normally provides, since UnityEvents
		// don't provide event passing.
		public UnityEventWithGameObject OnDraggedOut;

		// Mirrors NGUI's OnDragEnd event activation.
		public UnityEngine.Events.UnityEvent OnDraggedEnd;

		// Mirrors NGUI's OnInput event activation. Provides the text value that NGUI's event normally provides, since UnityEvents don't provide
		// event passing.
		public UnityEventWithString OnUserInput;

		// Mirrors NGUI's OnTooltip event activation. Provides the show value that NGUI's event normally provides, since UnityEvents don't provide
		// event passing.
		public UnityEventWithBool OnShowTooltip;

		// Mirrors NGUI's OnScroll event activation. Provides the delta value that NGUI's event normally provides, since UnityEvents don't provide
		// event passing.
		public UnityEventWithFloat OnScrolled;

		// Mirrors NGUI's OnKey event activation.
		public UnityEngine.Events.UnityEvent<KeyCode> OnKeyPressed;

		/// <summary>
		/// These handlers are private and never called in this class. Their names must match the
		/// messages the sender dispatches, so renaming one silently disconnects it.
		/// </summary>
		private void OnHover(bool isOver)
		{
			// A public event field can be left null, so each handler checks before invoking; an
			// unset event is simply skipped.
			if (OnHovered != null)
			{
				OnHovered.Invoke(isOver);
			}
		}

		private void OnPress(bool isDown)
		{
			if (OnPressed != null)
			{
				OnPressed.Invoke(isDown);
			}
		}

		private void OnSelect(bool selected)
		{
			if (OnSelected != null)
			{
				OnSelected.Invoke(selected);
			}
		}

		/// <summary>
		/// Listeners receive no pointer or position data, only the notification.
		/// </summary>
		private void OnClick()
		{
			if (OnClicked != null)
			{
				OnClicked.Invoke();
			}
		}

		private void OnDoubleClick()
		{
			if (OnDoubleClicked != null)
			{
				OnDoubleClicked.Invoke();
			}
		}

		private void OnDragStart()
		{
			if (OnDragStarted != null)
			{
				OnDragStarted.Invoke();
			}
		}

		/// <summary>
		/// The delta is forwarded unchanged, in whatever units the sender supplies.
		/// </summary>
		private void OnDrag(Vector2 delta)
		{
			if (OnDragged != null)
			{
				OnDragged.Invoke(delta);
			}
		}

		private void OnDragOver(GameObject draggedObject)
		{
			if (OnDraggedOver != null)
			{
				OnDraggedOver.Invoke(draggedObject);
			}
		}

		private void OnDragOut(GameObject draggedObject)
		{
			if (OnDraggedOut != null)
			{
				OnDraggedOut.Invoke(draggedObject);
			}
		}

		private void OnDragEnd()
		{
			if (OnDraggedEnd != null)
			{
				OnDraggedEnd.Invoke();
			}
		}

		/// <summary>
		/// The text arrives as given; no trimming or filtering is done here.
		/// </summary>
		private void OnInput(string text)
		{
			if (OnUserInput != null)
			{
				OnUserInput.Invoke(text);
			}
		}

		private void OnTooltip(bool show)
		{
			if (OnShowTooltip != null)
			{
				OnShowTooltip.Invoke(show);
			}
		}

		private void OnScroll(float delta)
		{
			if (OnScrolled != null)
			{
				OnScrolled.Invoke(delta);
			}
		}

		/// <summary>
		/// Every key is forwarded; listeners must check the KeyCode themselves.
		/// </summary>
		private void OnKey(KeyCode key)
		{
			if (OnKeyPressed != null)
			{
				OnKeyPressed.Invoke(key);
			}
		}
	}
}
