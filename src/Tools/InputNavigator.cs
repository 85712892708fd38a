/*
 * Adds Tab and Shift+Tab keyboard navigation between UI selectables on the EventSystem beside it,
 * moving down or up the Selectable navigation graph.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Tools
{
    [RequireComponent(typeof(EventSystem))]
    public class InputNavigator : MonoBehaviour
    {
        private EventSystem _eventSystem;

        void Start()
        {
            _eventSystem = GetComponent<EventSystem>();
        }

        void Update()
        {
            // Skipped while the EventSystem is already in the middle of a selection, so no second
            // selection starts inside another.
            if (!_eventSystem.alreadySelecting && Input.GetKeyDown(KeyCode.Tab))
            {
                bool shiftPressed = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);

                var currentObject = _eventSystem.currentSelectedGameObject;
                var current = currentObject != null ? currentObject.GetComponent<Selectable>() : null;
                Selectable next = null;
                if (current != null)
                    next = shiftPressed ? current.FindSelectableOnUp() : current.FindSelectableOnDown();

                // With nothing selected, or no neighbour in that direction, selection falls back
                // to the first entry in Selectable.allSelectables, so Tab from the last field
                // wraps there.
                if(next == null)
                {
                    var selectables = Selectable.allSelectables;
                    if(selectables != null && selectables.Count > 0)
                    {
                        next = Selectable.allSelectables[0];
                    }
                }

                if (next != null)
                {
                    _eventSystem.SetSelectedGameObject(next.gameObject);
                }

            }
        }
    }
}
