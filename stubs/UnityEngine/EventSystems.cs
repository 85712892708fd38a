// Stand-in for the Unity engine (UnityEngine.UI.dll): UnityEngine.EventSystems. There is no pointer
// device: events reach the handlers when something executes them (ExecuteEvents.Execute), as the event
// system does for a click.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void Start() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> s_Systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return s_Systems.FirstOrDefault(s => s != null && s.isActiveAndEnabled); }
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public bool alreadySelecting { get; private set; }

		/// <summary>
		/// Only stores the object. Unity's EventSystem also sends OnDeselect to the previous
		/// selection and OnSelect to the new one, and it logs an error for a call made while a
		/// selection is under way. Neither happens in this stub.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			alreadySelecting = true;
			currentSelectedGameObject = selected;
			alreadySelecting = false;
		}

		/// <summary>
		/// The UI graphics under the pointer, topmost first: active raycast targets whose rect, in
		/// world space, holds the pointer's position.
		/// </summary>
		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			var corners = new Vector3[4];
			// Unity asks each enabled raycaster and sorts the hits by sort order and depth. This
			// stub instead tests every Graphic in the scene with no camera, canvas or mask, and
			// compares the pointer's position directly against world-space corners.
			foreach (var g in FindObjectsOfType<UnityEngine.UI.Graphic>().Reverse())
			{
				if (!g.raycastTarget || !g.isActiveAndEnabled)
					continue;
				g.rectTransform.GetWorldCorners(corners);
				Vector2 p = eventData.position;
				if (p.x >= corners[0].x && p.x <= corners[2].x && p.y >= corners[0].y && p.y <= corners[2].y)
					raycastResults.Add(new RaycastResult { gameObject = g.gameObject });
			}
		}

		protected override void OnEnable() { s_Systems.Add(this); }
		protected override void OnDisable() { s_Systems.Remove(this); }
	}

	public struct RaycastResult
	{
		public GameObject gameObject { get; set; }
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public InputButton button { get; set; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);

		/// <summary>Calls the handler on each active and enabled component of the target that implements it.</summary>
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
				return false;
			var handlers = target.GetComponents<Component>().Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
			foreach (var h in handlers)
			{
				try
				{
					functor(h, eventData);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			return handlers.Count > 0;
		}
	}
}
