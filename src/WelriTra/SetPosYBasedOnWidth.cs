/*
 * Each frame sets local y on the line through (Width1, PosY1) and (Width2, PosY2) from the rect
 * width; 0→0 and 100→50 give 20 at width 40.
 */
using UnityEngine;

namespace WelriTra {
	public class SetPosYBasedOnWidth : MonoBehaviour {
		public float Width1;
		public float PosY1;
		public float Width2 = 1;
		public float PosY2 = 1;

		void Start() {
		}

		void Update() {
			var pos = transform.localPosition;
			var slope = (PosY2 - PosY1) / (Width2 - Width1);
			var width = (transform as RectTransform).rect.width;
			pos.y = PosY1 + slope * (width - Width1);
			transform.localPosition = pos;
		}
	}
}
