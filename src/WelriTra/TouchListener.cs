/*
 * Turns mouse or single-touch input over this object's 2D collider into press, drag, release and
 * exit events that carry the world-space point. Update tracks whether a contact is active and
 * picks the event each frame. Events fire only while the game is playing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace WelriTra
{
    [RequireComponent(typeof(Collider2D))]
    public class TouchListener : MonoBehaviour
    {
        public UnityEventWithVector2 PointerPressed = new UnityEventWithVector2();

        public UnityEventWithVector2 PointerDragged = new UnityEventWithVector2();

        public UnityEventWithVector2 PointerReleased = new UnityEventWithVector2();

        public UnityEvent PointerExited;

        bool _touching;
        Vector2 _touchPos;
        Collider2D _collider;

        void Start()
        {
            _collider = GetComponent<Collider2D>();
        }

        void Update()
        {
            var pos = new Vector3();
            bool collect = false;

            // The left mouse button takes priority. Touch is read only with exactly one finger
            // down, so multi-touch counts as no input.
            if (Input.GetMouseButton(0))
            {
                pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                collect = true;
            }
            else if (Input.touchCount == 1)
            {
                pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                collect = true;
            }

            if (collect)
            {
                _touchPos.x = pos.x;
                _touchPos.y = pos.y;
                if (_collider.OverlapPoint(_touchPos))
                {
                    if (!_touching)
                    {
                        _touching = true;
                        OnPress();
                    }
                    else
                    {
                        OnDrag();
                    }
                }
                else
                {
                    // Exit fires on every frame the held pointer is outside, and _touching stays
                    // set. Moving back inside therefore gives a drag, not a new press.
                    OnExit();
                }
            }
            else if (_touching)
            {
                // Release fires on the first frame with no input after a contact began, even if
                // the pointer ended outside the collider. _touchPos still holds the last sampled
                // point.
                OnRelease();
                _touching = false;
            }
        }

        void OnPress()
        {
            if (Game.Instance.IsPlaying && PointerPressed != null)
            {
                PointerPressed.Invoke(_touchPos);
            }
        }

        void OnDrag()
        {
            if (Game.Instance.IsPlaying && PointerDragged != null)
            {
                PointerDragged.Invoke(_touchPos);
            }
        }

        void OnRelease()
        {
            if (Game.Instance.IsPlaying && PointerReleased != null)
            {
                PointerReleased.Invoke(_touchPos);
            }
        }

        void OnExit()
        {
            if (Game.Instance.IsPlaying)
            {
                PointerExited.Invoke();
            }
        }
    }
}
