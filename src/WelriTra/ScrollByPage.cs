/*
 * Scrolls a grid layout horizontally by whole pages. It clamps the content's x position between 0
 * and the left edge of the last page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra {
	public class ScrollByPage : MonoBehaviour
	{
		[SerializeField] private GridLayoutGroup _content;

		public void ScrollPageLeft() {
			ScrollPage( -1 );
		}

		public void ScrollPageRight() {
			ScrollPage( 1 );
		}

		private void ScrollPage(int numPagesToScroll) {
			var itemSize = _content.cellSize + _content.spacing;
			var visibleContentSize = (transform as RectTransform).sizeDelta;
			// A page is as many whole cells as fit across this RectTransform's width.
			var pageWidth = ( Mathf.FloorToInt( visibleContentSize.x / itemSize.x ) ) * itemSize.x;

			var numItems = _content.transform.childCount;
			var numRowsVisible = Mathf.FloorToInt( ( visibleContentSize.y - _content.padding.top - _content.padding.bottom + _content.spacing.y ) / itemSize.y );
			var numColsVisible = Mathf.FloorToInt( ( visibleContentSize.x - _content.padding.left + _content.spacing.x ) / itemSize.x );
			// Example: 10 items with 2 rows and 3 columns visible gives ceil(10 / 6) = 2 pages.
			var numPages = Mathf.CeilToInt( (float)numItems / (float)( numRowsVisible * numColsVisible ) );

			var minPosX = -( numPages - 1 ) * pageWidth;
			var contentPos = _content.transform.localPosition;
			// Scrolling right lowers x, and the result stays within minPosX and 0.
			contentPos.x = Mathf.Min( 0, Mathf.Max( minPosX, contentPos.x - ( numPagesToScroll * pageWidth ) ) );
			_content.transform.localPosition = contentPos;
		}
	}
}
