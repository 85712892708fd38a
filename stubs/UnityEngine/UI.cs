// Stand-in for the Unity engine (UnityEngine.UI.dll and the UI parts of UnityEngine.dll). Nothing is
// drawn or laid out: the components keep their state (text, sprite, colour, isOn, value...), and their
// events fire as in Unity: a Button's onClick when it is clicked, a Toggle's or Slider's onValueChanged
// when its value changes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public bool overrideSorting { get; set; }
		public int sortingOrder { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		float m_Alpha = 1f;
		Color m_Color = Color.white;

		public void SetAlpha(float alpha) { m_Alpha = alpha; }
		public void SetColor(Color color) { m_Color = color; }
		public Color GetColor() { return m_Color; }
	}

	public enum TextAnchor
	{
		UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
		MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
		LowerLeft = 6, LowerCenter = 7, LowerRight = 8
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] Material m_Material;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public virtual Material material { get { return m_Material; } set { m_Material = value; } }
		public bool raycastTarget { get; set; } = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>(); } }
		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		/// <summary>
		/// Sets the colour at once and ignores duration, ignoreTimeScale and useAlpha; Unity fades
		/// the renderer colour over the duration.
		/// </summary>
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { canvasRenderer.SetColor(targetColor); }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = string.Empty;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
		public int fontSize { get; set; } = 14;
		public TextAnchor alignment { get; set; }
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		[SerializeField] Sprite m_Sprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Sprite overrideSprite { get; set; }
		public Type type { get; set; }
		public float fillAmount { get; set; } = 1f;

		public void SetNativeSize()
		{
			// Uses the sprite's pixel size and ignores overrideSprite; Unity sizes from the sprite
			// it shows and divides by its pixels per unit relative to the canvas.
			if (m_Sprite != null)
				rectTransform.sizeDelta = m_Sprite.rect.size;
		}
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = Color.white,
					highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
					colorMultiplier = 1f,
					fadeDuration = 0.1f
				};
			}
		}
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite pressedSprite { get; set; }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		protected enum SelectionState
		{
			Normal = 0,
			Highlighted = 1,
			Pressed = 2,
			Disabled = 3
		}

		public enum Transition
		{
			None = 0,
			ColorTint = 1,
			SpriteSwap = 2,
			Animation = 3
		}

		static readonly List<Selectable> s_Selectables = new List<Selectable>();

		/// <summary>The active and enabled selectables.</summary>
		public static List<Selectable> allSelectables { get { return s_Selectables; } }

		public Transition transition { get; set; } = Transition.ColorTint;
		public SpriteState spriteState { get; set; }

		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		public bool interactable
		{
			get { return m_Interactable; }
			set
			{
				if (m_Interactable == value)
					return;
				m_Interactable = value;
				DoStateTransition(currentSelectionState, false);
			}
		}

		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		protected override void OnEnable() { s_Selectables.Add(this); }
		protected override void OnDisable() { s_Selectables.Remove(this); }

		public Selectable FindSelectableOnUp() { return FindSelectable(Vector3.up); }
		public Selectable FindSelectableOnDown() { return FindSelectable(Vector3.down); }

		/// <summary>The nearest interactable selectable in that direction, as Unity's automatic navigation picks it.</summary>
		Selectable FindSelectable(Vector3 dir)
		{
			Selectable best = null;
			float bestScore = 0f;
			foreach (var s in s_Selectables)
			{
				if (s == this || !s.IsInteractable())
					continue;
				Vector3 d = s.transform.position - transform.position;
				float dot = Vector3.Dot(dir, d);
				if (dot <= 0f)
					continue;
				float score = dot / d.sqrMagnitude;
				if (score > bestScore)
				{
					bestScore = score;
					best = s;
				}
			}
			return best;
		}

		bool m_Pressed;

		protected SelectionState currentSelectionState
		{
			get
			{
				if (!IsInteractable())
					return SelectionState.Disabled;
				return m_Pressed ? SelectionState.Pressed : SelectionState.Normal;
			}
		}

		/// <summary>Interactable, and no parent CanvasGroup forbids it.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable)
				return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled)
				{
					if (!group.interactable)
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing here; Unity applies the transition's colour tint, sprite swap or animation
		/// trigger to the target graphic.
		/// </summary>
		protected virtual void DoStateTransition(SelectionState state, bool instant) { }

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		/// <summary>
		/// Presses for any pointer button and selects nothing; Unity reacts only to the left button
		/// and, when interactable, also makes this the selected object.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			m_Pressed = true;
			DoStateTransition(currentSelectionState, false);
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
			m_Pressed = false;
			DoStateTransition(currentSelectionState, false);
		}

		/// <summary>
		/// Hover is not tracked, so the state never becomes Highlighted as it does in Unity.
		/// </summary>
		public virtual void OnPointerEnter(PointerEventData eventData) { }
		public virtual void OnPointerExit(PointerEventData eventData) { }
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		/// <summary>
		/// A click with any pointer button invokes onClick; Unity's Button responds only to the
		/// left button.
		/// </summary>
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		[SerializeField] ToggleGroup m_Group;
		public Graphic graphic;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
					m_Group.UnregisterToggle(this);
				m_Group = value;
				if (m_Group != null)
					m_Group.RegisterToggle(this);
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		void Set(bool value, bool sendCallback)
		{
			if (m_IsOn == value)
				return;
			m_IsOn = value;
			if (m_Group != null && m_IsOn)
				m_Group.NotifyToggleOn(this);
			if (graphic != null)
				graphic.canvasRenderer.SetAlpha(m_IsOn ? 1f : 0f);
			if (sendCallback)
				onValueChanged.Invoke(m_IsOn);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (m_Group != null)
				m_Group.RegisterToggle(this);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (m_Group != null)
				m_Group.UnregisterToggle(this);
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			// The last toggle on in its group stays on, and still reports it.
			if (m_IsOn && m_Group != null && !m_Group.allowSwitchOff && m_Group.ActiveToggles().Count() <= 1)
			{
				onValueChanged.Invoke(true);
				return;
			}
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		internal void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		internal void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }

		/// <summary>
		/// A toggle that is not in this group is accepted; Unity throws an ArgumentException for
		/// it.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in m_Toggles.ToArray())
				if (t != toggle)
					t.isOn = false;
		}

		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }
	}

	public class InputField : Selectable
	{
		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = string.Empty;
		[SerializeField] Text m_TextComponent;

		public OnChangeEvent onValueChanged = new OnChangeEvent();

		public Graphic placeholder { get; set; }
		public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; } }

		public string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				if (m_TextComponent != null)
					m_TextComponent.text = value;
				onValueChanged.Invoke(m_Text);
			}
		}

		/// <summary>
		/// Does nothing, because no caret is kept; Unity moves the caret to the end of the text.
		/// </summary>
		public void MoveTextEnd(bool shift) { }
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue { get; set; }
		public float maxValue { get; set; } = 1f;
		public bool wholeNumbers { get; set; }

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers)
					v = Mathf.Round(v);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
			public Sprite image { get; set; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] int m_Value;
		public DropdownEvent onValueChanged = new DropdownEvent();
		public List<OptionData> options = new List<OptionData>();

		public int value
		{
			get { return m_Value; }
			set
			{
				// With no options, the value is stored unclamped and reported; Unity ignores the
				// assignment during play when there are no options.
				if (options.Count > 0)
					value = Mathf.Clamp(value, 0, options.Count - 1);
				if (m_Value == value)
					return;
				m_Value = value;
				onValueChanged.Invoke(m_Value);
			}
		}
	}

	public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;
		public Vector2 velocity { get; set; }

		RectTransform ViewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		/// <summary>0 to 1 along each axis: how far the content is scrolled within the view.</summary>
		public Vector2 normalizedPosition
		{
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
		}

		public float horizontalNormalizedPosition
		{
			get { return GetNormalized(0); }
			set { SetNormalized(0, value); }
		}

		public float verticalNormalizedPosition
		{
			get { return GetNormalized(1); }
			set { SetNormalized(1, value); }
		}

		float GetNormalized(int axis)
		{
			if (m_Content == null)
				return 0f;
			float hidden = m_Content.rect.size[axis] - ViewRect.rect.size[axis];
			if (hidden <= 0f)
				return 0f;
			float offset = ViewRect.rect.min[axis] - (m_Content.localPosition[axis] + m_Content.rect.min[axis]);
			return Mathf.Clamp01(offset / hidden);
		}

		void SetNormalized(int axis, float value)
		{
			if (m_Content == null)
				return;
			float hidden = Mathf.Max(0f, m_Content.rect.size[axis] - ViewRect.rect.size[axis]);
			Vector3 p = m_Content.localPosition;
			p[axis] = ViewRect.rect.min[axis] - value * hidden - m_Content.rect.min[axis];
			m_Content.localPosition = p;
			// Fires onValueChanged at once; Unity raises it in LateUpdate after the content has
			// moved, and also zeroes the velocity on that axis.
			m_OnValueChanged.Invoke(normalizedPosition);
		}

		public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
		public virtual void OnBeginDrag(PointerEventData eventData) { }

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (m_Content == null)
				return;
			// The raw pointer delta moves the content, unlike in Unity: there is no button check,
			// no conversion into the content's space and no elastic or clamped limit at the edges.
			Vector2 d = eventData.delta;
			if (!horizontal) d.x = 0f;
			if (!vertical) d.y = 0f;
			m_Content.localPosition += (Vector3)d;
			m_OnValueChanged.Invoke(normalizedPosition);
		}

		public virtual void OnEndDrag(PointerEventData eventData) { }
	}

	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;
	}

	public abstract class LayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
		public Vector2 spacing { get; set; }
	}

	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}

	public class VertexHelper
	{
		readonly List<UIVertex> m_Vertices = new List<UIVertex>();

		public int currentVertCount { get { return m_Vertices.Count; } }
		public void GetUIVertexStream(List<UIVertex> stream) { stream.Clear(); stream.AddRange(m_Vertices); }
		public void PopulateUIVertex(ref UIVertex vertex, int i) { vertex = m_Vertices[i]; }
		public void SetUIVertex(UIVertex vertex, int i) { m_Vertices[i] = vertex; }
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
