using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace WelriTra.Tutorial {

	/// <summary>
	/// These tutorial helper methods are for letting the user interact with the tutorial highlight without breaking the tutorial.
	/// The highlight in the tutorial draws a hole in the black overlay, showing a "raycast blocker" in its place.
	/// The tutorial interupts the flow of events whenever a new tutorial sequence is displayed.
	/// It does this by taking all raycasts and not passing them on to the game (by making it impossible
	/// for the raycast to actually hit a collider under the black overlay).
	/// This means that the player can't interact with the highlighted object, because raycasts aren't passed
	/// on to the game while the highlight is present. This class remedies that by intercepting raycasts inside
	/// the highlighted area, and passes them on to the object inside the highlighted area.
	/// </summary>
	public class TutorialEventIntercepter : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {

		private TutorialPlayer _player;
		private TutorialPlayer Player {
			get {
				if(_player == null) {
					_player = GetComponentInParent<TutorialPlayer>();
				}
				return _player;
			}
		}
	

		/// <summary>
		/// The settings button is checked first so it stays usable during any step. A click on the
		/// target only advances the tutorial when the current step is not blocking.
		/// </summary>
		void IPointerClickHandler.OnPointerClick(PointerEventData eventData) {
			if(IsOverSettingsButton(eventData)) {
				SendEvent(SendClickEvent, TutorialSceneReferences.GetButton(ButtonName.Settings).gameObject);
			}
			else if(IsOverTargetButton(eventData) && !IsBlocking()) {
				SendEvent(SendClickEvent, GetTargetObject());
				Next();
			}
		}

		/// <summary>
		/// Presses reach the target even on blocking steps, and the player is told about the press.
		/// </summary>
		void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
			if(IsOverSettingsButton(eventData)) {
				SendEvent(SendDownEvent, TutorialSceneReferences.GetButton(ButtonName.Settings).gameObject);
			}
			else if(IsOverTargetButton(eventData)) {
				SendEvent(SendDownEvent, GetTargetObject());
				Down();
			}
		}

		/// <summary>
		/// Forwards the release to the settings button, or to the target and notifies the player.
		/// </summary>
		void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
			if(IsOverSettingsButton(eventData)) {
				SendEvent(SendUpEvent, TutorialSceneReferences.GetButton(ButtonName.Settings).gameObject);
			}
			else if(IsOverTargetButton(eventData)) {
				SendEvent(SendUpEvent, GetTargetObject());
				Up();
			}
		}


		private bool IsOverSettingsButton(PointerEventData eventData) {
			var raycastResults = new List<RaycastResult>();

			// RaycastAll returns every hit under the pointer, not just the topmost one, so the
			// button is found even beneath the overlay.
			EventSystem.current.RaycastAll(eventData, raycastResults);
			foreach(var raycastResult in raycastResults) {
				if(raycastResult.gameObject == TutorialSceneReferences.GetButton(ButtonName.Settings).gameObject) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Without a target, SendEvent drops the forwarded event but Next, Down and Up still run,
		/// so any tap can advance a non-blocking step.
		/// </summary>
		private bool IsOverTargetButton(PointerEventData eventData) {
			//there's no specific target, so we can always accept raycasts
			if(GetTargetObject() == null) {
				return true;
			}

			var raycastResults = new List<RaycastResult>();

			EventSystem.current.RaycastAll(eventData, raycastResults);
			foreach(var raycastResult in raycastResults) {
				if(raycastResult.gameObject == GetTargetObject()) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A missing current step counts as non-blocking.
		/// </summary>
		private bool IsBlocking() {
			return Player.CurrentStep != null ? Player.CurrentStep.Blocking : false;
		}

		/// <summary>
		/// A null target skips sending without reporting anything.
		/// </summary>
		private void SendEvent(Action<GameObject> sendFunctor, GameObject target) {
			if(target != null) {
				sendFunctor(target);
			}
		}

		/// <summary>
		/// Handlers receive fresh event data with no pointer position, not the original eventData.
		/// </summary>
		private void SendDownEvent(GameObject target) {
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
		}

		private void SendUpEvent(GameObject target) {
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
		}

		private void SendClickEvent(GameObject target) {
			ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}


		private void Next() {
			if(Player != null) {
				Player.Next();
			}
		}

		private void Down() {
			if(Player != null) {
				Player.OnPointerDown();
			}
		}

		private void Up() {
			if(Player != null) {
				Player.OnPointerUp();
			}
		}

		private void Clear() {
			if(Player != null) {
				Player.Clear(true);
			}
		}

		/// <summary>
		/// Null when there is no player, no current step, no target button on the step, or no
		/// button assigned.
		/// </summary>
		private GameObject GetTargetObject() {
			if(Player == null) {
				return null;
			}
			if(Player.CurrentStep == null) {
				return null;
			}
			return Player.CurrentStep.HasTargetButton && Player.CurrentButtonTarget != null ? Player.CurrentButtonTarget.gameObject : null;
		}
	}
}
