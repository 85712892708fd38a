/*
 * Lays the transform's children out as a 3D carousel driven by one float position: item i sits at
 * position + i, and the selected index is the negated, rounded position. Pointer events buffer a
 * per-frame velocity. On release, that velocity is replaced by one whose damped coasting stops
 * exactly on a whole index. LateUpdate damps, pulls back past either end, advances the position
 * and eases each child toward its pose. GoToIndex instead runs a coroutine that steers the
 * velocity and holds back selection events while it runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;
using System;
using Tools;

public class Carousel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IInitializePotentialDragHandler,
IEndDragHandler, IBeginDragHandler{

    /// <summary>
    /// Invoked with the new index when the rounded position enters another item and no GoToIndex
    /// animation is flagged.
    /// </summary>
    public UnityEventWithInt _selectedItemChange;

    /// <summary>
    /// Dragging applies pointer velocity undamped; Sliding decays velocity every frame.
    /// </summary>
    enum State{
		Dragging,
		Sliding
	}

	private List<Transform> _items = new List<Transform> ();
	private State _state = State.Sliding;

	/// <summary>
	/// Position 0 centres item 0 and -n centres item n; the resting range is -(Count-1) to 0.
	/// </summary>
	private float _position;		// Current carousel position
	private float _velocity;		// Velocity of carousel

	private int _currentSelectedIndex;

	/// <summary>
	/// Scales pointer pixel deltas into carousel units per frame.
	/// </summary>
	[SerializeField]
	private float _dragSpeedFactor = 0.05f;

	/// <summary>
	/// Fraction of velocity removed each sliding frame; also drives the coasting-distance maths.
	/// </summary>
	[Range (0.0f, 1.0f)]
	[SerializeField]
	private float _dragDamp = 0.1f;

	[SerializeField]
	private float _stackOffset = 2.0f;

	[SerializeField]
	private float _horizontalOffset = 4.0f;

	[SerializeField]
	private float _dephtOffset = 2.0f;

	[Range (0, 90)]
	[SerializeField]
	private float _tiltAngle = 60.0f;

	/// <summary>
	/// Item slides from centre to its side pose as |pos| * this goes from 0 to 1, so 0.66 reaches
	/// the side at about 1.52.
	/// </summary>
	[Range(0.001f,5.0f)]
	[SerializeField]
	private float _easingCrossover = 0.66f;

	[SerializeField]
	private float _overflowResistance = 6.0f;

	[Range(0.0f,1.0f)]
	[SerializeField]
	private float _overflowBack = 0.733f;

	private Tools.CoroutineHandler _anim;

	/// <summary>
	/// Set by GoToIndex and cleared only when a potential drag starts.
	/// </summary>
	private bool _isAnimating = false;

	private float _pointerVelocity;

	/// <summary>
	/// Pointer events only buffer a velocity; LateUpdate consumes it once per frame.
	/// </summary>
	private bool _pointerVelocityIsDirty;

	public void GoToIndex(int index){

		// An out-of-range index is logged but still animated to; ClampScrollEase then pulls the
		// position back.
		if (index < 0 || index >= _items.Count) {
			Debug.LogErrorFormat ("Carousel trying to go to out of bounds index {0}.", index);
		}

		var targetPosition = -index;

		// Only one coroutine may write _velocity at a time.
		_anim.SafeStop ();

		_anim = new Tools.CoroutineHandler (this, LerpToPos (targetPosition)).Start();

		_isAnimating = true;
	}

	//
	//	IPointerX overrides
	//
    void IBeginDragHandler.OnBeginDrag(PointerEventData eventData){
		_state = State.Dragging;
	}

	/// <summary>
	/// Touching the carousel cancels a programmed move so the finger takes over.
	/// </summary>
	void IInitializePotentialDragHandler.OnInitializePotentialDrag(PointerEventData eventData){
		_anim.SafeStop ();
		_isAnimating = false;
	}

	void IDragHandler.OnDrag(PointerEventData eventData){
		_pointerVelocityIsDirty = true;
		// The velocity is this event's delta, so while dragging the items follow the pointer
		// one-to-one.
		_pointerVelocity = VelocityFromPointerData (eventData);
	}

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData){
		_pointerVelocityIsDirty = true;
		_pointerVelocity = VelocityFromPointerData (eventData);	
	}

	/// <summary>
	/// Projects where the release flick would coast, rounds that to an index, and replaces the
	/// velocity so the decay ends there. With damp 0.1, position -0.2 and velocity -0.15, the coast
	/// is -1.35, so it stops at -1.55, rounds to -2, and the new velocity is -0.2.
	/// </summary>
	void IPointerUpHandler.OnPointerUp(PointerEventData eventData){
		_state = State.Sliding;

		var instantPointerVelocity = VelocityFromPointerData (eventData);

		var stopPosition = StopPosFromVelocity (instantPointerVelocity);
	
		var newStopPos = Mathf.Round (stopPosition);

		_velocity = VelocityFromDistance(newStopPos - _position);
	}

	void IEndDragHandler.OnEndDrag(PointerEventData eventData){
		
	}

	float StopPosFromVelocity(float velocity){
		return _position + DistanceFromVelocity (velocity);
	}

	float VelocityFromPointerData(PointerEventData eventData){
		// Dividing by screen height makes a swipe over the same share of the screen give the same
		// speed at any resolution.
		return eventData.delta.x * (2560.0f / Screen.height) * _dragSpeedFactor;
	}

	/// <summary>
	/// Sums the steps LateUpdate takes while sliding: each frame scales velocity by (1-d) before
	/// adding it, giving v(1-d)/d. With damp 0.1, velocity 1 coasts 9 units. VelocityFromDistance
	/// is the inverse.
	/// </summary>
	float DistanceFromVelocity(float velocity){
		return (velocity / _dragDamp) - velocity;
	}

	float VelocityFromDistance(float dist){
		// deriving from geometric series sum
		//  result = velocity + (velocity * damp ) + ( velocity * (damp ^ 2) ) + ...
		//  result = velocity / (1 - dampedTime)
		return dist * _dragDamp / (1.0f - _dragDamp);
	}

	void Start(){
		Refresh ();
	}

	/// <summary>
	/// Rebuilds the item list from the children in sibling order and hands each its index. Call it
	/// again after children change.
	/// </summary>
	public void Refresh(){

		_items.Clear ();

		for(int i = 0; i < transform.childCount; i++){
			var child = transform.GetChild (i);

			_items.Add (child);
			InitializeCarouselItem (i, child);
		}
	}

	int GetSelectedIndex(){
		// A position of -2.4 selects item 2.
		return -Mathf.RoundToInt (_position);
	}

	void InitializeCarouselItem(int i, Transform item){
		var carouselItem = item.GetComponent<ICarouselItem> ();
		if (carouselItem != null) {
			carouselItem.InitializeCarouselItem (this, i);
		}
	}

	void LateUpdate(){

		// Buffered pointer velocity overrides whatever sliding or animation left behind.
		if (_pointerVelocityIsDirty) {
			_velocity = _pointerVelocity;
			_pointerVelocity = 0.0f;
			_pointerVelocityIsDirty = false;
		}

		if (_state == State.Sliding) {
			var dampingSpeed = _velocity * _dragDamp;
			_velocity -= dampingSpeed;
		}
	
		// Clamping runs before the stop threshold and the move, so the pullback applies in this
		// same frame.
		ClampScrollEase ();

		const float dampingThreshold = 0.0002f;
		// Snaps tiny velocities to zero so sliding ends instead of decaying forever.
		if (Mathf.Abs (_velocity) < dampingThreshold) {
			_velocity = 0.0f;
		}

		_position += _velocity;

		for (int i = 0; i < _items.Count; ++i) {
			var itemPosition = _position + i;
			UpdateItemPositionAndRotation (_items [i], itemPosition);
		}

		// all carousel transforms are in, work out which selection this is
		var currentSelection = GetSelectedIndex ();

		if (_currentSelectedIndex != currentSelection) {
			if (!_isAnimating) { //Don't send a new index while a programmed change of positions is in progress
				_currentSelectedIndex = currentSelection;
				_selectedItemChange.Invoke (currentSelection);
			}
		}
	}

	/// <summary>
	/// Never moves the position itself. Each frame it sets velocity to 20% of the remaining gap,
	/// and LateUpdate then damps, clamps and applies it. The loop ends within 0.01 of the target.
	/// </summary>
	IEnumerator LerpToPos(float targetPos){
		
		while(Mathf.Abs(_position - targetPos) > 0.01f){
			var newPosition = Mathf.Lerp (_position, targetPos, 0.2f);
			_velocity = newPosition - _position;
			yield return null;
		}

		yield return null;
	}


	/// <summary>
	/// While sliding out of range, velocity blends toward one that coasts back to the nearest end.
	/// While dragging, the pull is resisted instead.
	/// </summary>
	void ClampScrollEase(){
		var clampedPos = Mathf.Clamp (_position, -(_items.Count - 1.0f), 0);
		var dist = Mathf.Abs (clampedPos - _position);
		var overflow = dist > 0.01f;

		if (overflow) {
			if (_state == State.Sliding) {
				// we resolve infitite series dampening			
				var targetVelocity = VelocityFromDistance (clampedPos - _position);
			
				// blend between current and target velocity with return value
				// applying the scaling as ease tween back to bounds
				_velocity = Mathf.Lerp (_velocity, targetVelocity, _overflowBack);
			} else {
				// While dragging past an edge, the velocity is divided by overflow times
				// resistance, never by less than one. At 0.5 past with resistance 6, the drag is cut
				// to a third.
				_velocity = _velocity / Mathf.Max (1.0f, dist * _overflowResistance);
			}
		}

	}


	void UpdateItemPositionAndRotation(Transform item, float itemPosition){
		var targetPosition = CalculateItemPosition (itemPosition);
		var targetRotation = CalculateItemRotation (itemPosition);

		EasePosition (item, targetPosition);
		EaseRotation (item, targetRotation);
	}

	/// <summary>
	/// Moves from the pivot toward the left or right side slot by |pos| * crossover; Vector3.Lerp
	/// caps this at the side slot. Beyond it, items stack further out. With crossover 0.66 and pos
	/// 3, easing is 1.98, so the item sits 0.98 * 2 = 1.96 past the right slot.
	/// </summary>
	Vector3 CalculateItemPosition(float pos){

		var centralPosition = transform.position;

		var rightPosition = transform.position + new Vector3 (_horizontalOffset, 0, _dephtOffset);
		var leftPosition = transform.position + new Vector3 (-_horizontalOffset, 0, _dephtOffset);

		var leftIndex = pos < 0;

		var absPos = Mathf.Abs (pos);

		var easingIndex = absPos * _easingCrossover;

		var itemPosition = Vector3.Lerp (centralPosition, leftIndex ? leftPosition : rightPosition, easingIndex);

		if (easingIndex > 1) {
			var stacking = new Vector3 (Mathf.Sign(pos) * (easingIndex - 1.0f) * _stackOffset, 0, 0);
			itemPosition += stacking;
		}

		return itemPosition;
	}

	Quaternion CalculateItemRotation(float pos){
		var centralRotation = transform.rotation;

		var rightRotation = Quaternion.Euler (0.0f, _tiltAngle,0);
		var leftRotation = Quaternion.Euler (0.0f, -_tiltAngle, 0);

		var leftIndex = pos < 0;

		var absPos = Mathf.Abs (pos);

		var easingIndex = absPos * _easingCrossover;

		// Quaternion.Lerp caps t at 1, so items past the crossover keep the full tilt.
		var itemRotation = Quaternion.Lerp (centralRotation, leftIndex ? leftRotation : rightRotation, easingIndex);

		return itemRotation;
	}

	/// <summary>
	/// Moves 40% of the remaining gap each call, so items trail the computed pose by a few frames.
	/// </summary>
	static void EasePosition(Transform item, Vector3 targetPos){
		const float smoothFactor = 0.4f;
		item.position = Vector3.Lerp (item.position, targetPos, smoothFactor);
	}

	static void EaseRotation(Transform item, Quaternion targetRot){
		const float smoothFactor = 0.2f;
		item.rotation = Quaternion.Lerp (item.rotation, targetRot, smoothFactor);
	}
}
