/*
 * Each frame sets this RectTransform's sizeDelta to the parent's rect size, capped by MaxWidth and
 * MaxHeight. A limit of zero or less leaves that axis unchanged.
 */
using UnityEngine;


namespace Tools
{
	public class LayoutMaxSize : MonoBehaviour
	{
		public float MaxWidth = 400;
		public float MaxHeight = 600;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			RectTransform parent = transform.parent as RectTransform;
			RectTransform self = transform as RectTransform;

			Vector2 myDelta = self.sizeDelta;

			// Example: a parent 500 wide with MaxWidth 400 gives 400, and a parent 300 wide gives
			// 300.
			if (MaxWidth > 0)
			{
				myDelta.x = Mathf.Min(parent.rect.width, MaxWidth);
			}

			if (MaxHeight > 0)
			{
				myDelta.y = Mathf.Min(parent.rect.height, MaxHeight);
			}

			self.sizeDelta = myDelta;
		}
	}
}
