/*
 * Recycles a fixed pool of (_numColumns + 1) × _numRows item views across a horizontally paged
 * grid. Initialize must run first: it sizes the content to one viewport, computes cell spacing,
 * builds the inactive pool and subscribes to ScrollRect scrolling. SetItemsCount then sizes the
 * content to the page count, jumps to a page and lays out the pool from _startColumn.
 * OnContentMoved shifts whole columns of views from one end of _itemsList to the other as the
 * content is dragged. Each time a view is placed, OnItemMovedEvent reports it with a data index so
 * the listener can fill it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelriTra {
	public class ScrollGridContent : MonoBehaviour
	{
		#region fields

		[SerializeField] private int _numColumns = 4;
		[SerializeField] private int _numRows = 3;
		[SerializeField] private Vector2 _margins = Vector2.zero;

		[SerializeField] private GameObject _itemPrefab;

		[Serializable]
		public class ItemMovedEvent : UnityEvent<RectTransform, int> {}
		public ItemMovedEvent OnItemMovedEvent;
		public UnityEventWithInt OnPageChanged;

		/// <summary>
		/// The viewport size captured in Initialize: x is the page width and y the height the rows
		/// share.
		/// </summary>
		private Vector2 _contentVisibleWidth;
		/// <summary>
		/// Per-cell step, equal to the viewport size minus both margins, divided by the column or
		/// row count.
		/// </summary>
		private Vector2 _spacing;
		/// <summary>
		/// Pool ordered by column from left to right, with rows top to bottom inside each column;
		/// OnContentMoved keeps that order by moving views between the ends.
		/// </summary>
		List<RectTransform> _itemsList;
		int _startColumn; // first visible column

		#endregion

		#region properties

		/// <summary>
		/// Gets the number of items per page.
		/// </summary>
		/// <value>The number of items per page.</value>
		public int NumItemsPerPage {
			get {
				return _numColumns * _numRows;
			}
		}

		/// <summary>
		/// Gets the index of current page.
		/// </summary>
		/// <value>The index of current page.</value>
		public int CurrentPageIndex {
			get {
				// Example: with a 600-wide viewport and content at x = -900, this gives page 1.
				int currentPageIndex = 0;
				RectTransform contentRT = transform as RectTransform;
				if(contentRT != null) {
					// update current page index
					currentPageIndex = Mathf.FloorToInt( -contentRT.localPosition.x / _contentVisibleWidth.x );
				}
				return currentPageIndex;
			}
		}

		/// <summary>
		/// Gets the number of total pages.
		/// </summary>
		/// <value>The number of total pages.</value>
		public int NumPages {
			get {
				int numPages = 0;
				RectTransform contentRT = transform as RectTransform;
				if(contentRT != null) {
					// Reads back the content width set by Initialize (one page) or by
					// SetItemsCount (one width per page).
					numPages = Mathf.RoundToInt( contentRT.rect.width / _contentVisibleWidth.x );
				}
				return numPages;
			}
		}

		#endregion

		#region subscripted methods

		/// <summary>
		/// Returns null if the component was destroyed; otherwise returns the pool views, which
		/// stay inactive and unpositioned until SetItemsCount.
		/// </summary>
		public RectTransform[] Initialize()
		{
			if(this == null)
				return null;
			var scrollRect = GetComponentInParent<ScrollRect>();
			_contentVisibleWidth = scrollRect.viewport.rect.size;
			_spacing.x = ( _contentVisibleWidth.x - ( 2.0f * _margins.x ) ) / _numColumns;
			_spacing.y = ( _contentVisibleWidth.y - ( 2.0f * _margins.y ) ) / _numRows;
			_startColumn = 0;

			// create initial grid of items
			(transform as RectTransform).SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, _contentVisibleWidth.x );

			// init content items
			scrollRect.onValueChanged.AddListener( OnContentMoved );
			transform.DestroyAllChildren( false );
			_itemsList = new List<RectTransform>();
			// The column beyond one page lets the pool cover columns that come into view while
			// scrolling between pages.
			for( int col = 0; col < _numColumns + 1; ++col ) {
				for( int row = 0; row < _numRows; ++row ) {
					GameObject instantiatedItem = Instantiate( _itemPrefab );
					RectTransform itemRT = instantiatedItem.transform as RectTransform;
					itemRT.SetParent( transform, false );
					itemRT.pivot = new Vector2( 0.5f, 0.5f );
					// Top-left anchors with centered pivots match ComputePosition, which measures
					// from the top-left corner to cell centers.
					itemRT.anchorMin = new Vector2( 0, 1 );
					itemRT.anchorMax = new Vector2( 0, 1 );
					itemRT.gameObject.SetActive( false );
					_itemsList.Add( itemRT );
				}
			}
			return _itemsList.ToArray();
		}

		/// <summary>
		/// Sets the items count. If the items are fewer than _numColumns * _numRows, there will be no pagination and content size should decrease appropriately.
		/// </summary>
		/// <param name="itemsCount">Items count.</param>
		/// <param name="pageIndex">Page index to display.</param>
		public void SetItemsCount(int itemsCount, int pageIndex = -1)
		{
			if(this != null)
			{
				// A negative pageIndex keeps the page currently scrolled to.
				if(pageIndex < 0)
					pageIndex = CurrentPageIndex;
				// Example: 25 items at 4×3 per page give ceil(25 / 12) = 3 pages; 0 items still
				// give one page.
				int numPages = Mathf.Max( 1, Mathf.CeilToInt( (float)itemsCount / NumItemsPerPage ) );
				(transform as RectTransform).SetSizeWithCurrentAnchors( RectTransform.Axis.Horizontal, numPages * _contentVisibleWidth.x );
				// NumPages already reflects the width set just above, so the page is clamped to
				// the new count.
				pageIndex = Mathf.Clamp( pageIndex, 0, NumPages - 1 );
				_startColumn = _numColumns * pageIndex;
				Vector2 contentPos = transform.localPosition;
				contentPos.x = -pageIndex * _contentVisibleWidth.x;
				transform.localPosition = contentPos;

				// if only one page available, disable last col since it's not used
				bool disableLastCol = false;
				// On the last page the start moves one column left, so the pool's extra column
				// lands on the column before the page instead of past the end.
				if( NumPages <= 1 )
					disableLastCol = true;
				else if( _startColumn == _numColumns * ( NumPages - 1 ) )
					--_startColumn;

				// check if list items should be enabled/disabled
				int itemIndex = 0;
				for( int col = 0; col <= _numColumns; ++col )
				{
					int actualCol = _startColumn + col;
					for( int row = 0; row < _numRows; ++row )
					{
						RectTransform itemRT = _itemsList[ itemIndex ];
						if( pageIndex >= 0 )
							itemRT.anchoredPosition = ComputePosition( actualCol, row );
						// With a single page the extra column stays inactive and is not reported.
						bool enableListItem = col < _numColumns || !disableLastCol;
						itemRT.gameObject.SetActive( enableListItem );
						// Every active view is reported, including indexes past itemsCount, so the
						// listener must handle indexes beyond its data.
						if( enableListItem && OnItemMovedEvent != null )
							OnItemMovedEvent.Invoke( itemRT, ComputeItemIndex( actualCol, row ) );
						++itemIndex;
					}
				}
				if( OnPageChanged != null )
					OnPageChanged.Invoke( pageIndex );
			}
		}
		#endregion

		#region private methods

		/// <summary>
		/// Maps an absolute column and row to a data index ordered row by row inside each page.
		/// Example with 4 columns and 3 rows: column 5, row 2 is page 1, local column 1, giving 12
		/// + 1 + 8 = 21.
		/// </summary>
		private int ComputeItemIndex( int x, int y )
		{
			int pageIndex = x / _numColumns;
			int colIndex = x - ( pageIndex * _numColumns );
			return pageIndex * NumItemsPerPage + colIndex + y * _numColumns;
		}

		private Vector2 ComputePosition( int posX, int posY )
		{
			// Example: a margin of 10 and a spacing of 100 put column 2 at x = 10 + 250 = 260; y
			// grows negative downward.
			float computedPosX = _margins.x + _spacing.x * ( 0.5f + posX );
			float computedPosY = -_margins.y - _spacing.y * ( 0.5f + posY );
			return new Vector2( computedPosX, computedPosY );
		}

		/// <summary>
		/// Scroll listener: it counts how many whole columns the leftmost view has passed beyond
		/// the left edge and moves that many columns from the front of the pool to the right end;
		/// if there are none, it checks the rightmost view against the right edge and moves columns
		/// back to the front.
		/// </summary>
		private void OnContentMoved( Vector2 delta )
		{
			if(this != null)
			{
				RectTransform contentRT = transform as RectTransform;
				bool updatedPosition = false;
				RectTransform itemRT = _itemsList.First().transform as RectTransform;
				int numNewColumnsVisible = Mathf.FloorToInt( (-(itemRT.localPosition.x - 0.5f * _spacing.x + contentRT.localPosition.x)) / itemRT.rect.width );
				// This limit keeps _startColumn from passing the first column of the last page.
				numNewColumnsVisible = Mathf.Min( (NumPages-1) * _numColumns - _startColumn, numNewColumnsVisible );

				// Recorded before the second clamp, so the page event still fires when that clamp
				// brings the count down to zero.
				updatedPosition = numNewColumnsVisible > 0;

				// clamp newly visible columns to current number of pages
				numNewColumnsVisible = Mathf.Min( (NumPages-1) * _numColumns - _startColumn - 1, numNewColumnsVisible );

				if( numNewColumnsVisible > 0 )
				{
					// The pool currently ends at column _startColumn + _numColumns, so new columns
					// start just after it.
					for( int newCol = _startColumn + _numColumns + 1; newCol <= _startColumn + _numColumns + numNewColumnsVisible; ++newCol ) {
						for( int row = 0; row < _numRows; ++row ) {
							// relocate item from other side of the list
							RectTransform moveItemRT = _itemsList[ 0 ];
							moveItemRT.anchoredPosition = ComputePosition( newCol, row );
							moveItemRT.gameObject.SetActive( true );
							_itemsList.RemoveAt( 0 );
							// Moving index 0 to the end keeps _itemsList in left-to-right order.
							_itemsList.Add( moveItemRT );
							if( OnItemMovedEvent != null ) 
								OnItemMovedEvent.Invoke( moveItemRT, ComputeItemIndex( newCol, row ) );
						}
					}
					_startColumn += numNewColumnsVisible;
				}
				else
				{
					RectTransform rightMostItemRT = _itemsList.Last().transform as RectTransform;
					int numNewColumnsVisibleLeft = Mathf.FloorToInt( ( ( rightMostItemRT.localPosition.x + 0.5f * _spacing.x + contentRT.localPosition.x - _contentVisibleWidth.x ) ) / itemRT.rect.width );
					// Cannot move left of column 0.
					numNewColumnsVisibleLeft = Mathf.Min( _startColumn, numNewColumnsVisibleLeft );
					if( numNewColumnsVisibleLeft > 0 )
					{
						updatedPosition = true;
						int indexToMove = _itemsList.Count - 1;
						for( int newCol = _startColumn - 1; newCol >= _startColumn - numNewColumnsVisibleLeft; --newCol )
						{
							// Rows run bottom to top and each view is inserted at index 0, so the
							// front of the list ends up in column-then-row order again.
							for( int row = _numRows - 1; row >= 0; --row )
							{
								RectTransform moveItemRT = _itemsList[ indexToMove ];
								moveItemRT.anchoredPosition = ComputePosition( newCol, row );
								moveItemRT.gameObject.SetActive( true );
								_itemsList.RemoveAt( indexToMove );
								_itemsList.Insert( 0, moveItemRT );
								if( OnItemMovedEvent != null ) 
									OnItemMovedEvent.Invoke( moveItemRT, ComputeItemIndex( newCol, row ) );
							}
						}
						_startColumn -= numNewColumnsVisibleLeft;
					}
				}

				// OnPageChanged fires only when views were moved, not on every scroll event.
				if( updatedPosition && OnPageChanged != null )
					OnPageChanged.Invoke( CurrentPageIndex );
			}
		}
		#endregion
	}
}
