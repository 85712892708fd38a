/*
 * Sets the orthographic camera size so the canvas's reference layout still fits on windows that
 * are taller for their width than the reference. Because of ExecuteInEditMode this also runs in
 * the editor. One frame after play starts, it switches the canvas to world space and disables
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[ExecuteInEditMode]
public class CameraScaling : MonoBehaviour {

	[SerializeField]
	private CanvasScaler _scaler;

	[SerializeField]
	private Camera _camera;

	[SerializeField]
	private float _baseCameraSize = 256.0f;

	void Awake(){
		UpdateScale ();
	}

	IEnumerator Start(){
		yield return null;
		if (Application.isPlaying) {
			_scaler.GetComponent<Canvas> ().renderMode = RenderMode.WorldSpace;
			enabled = false;
		}
	}

	void UpdateScale(){
		float windowAspect = (float)Screen.height / (float)Screen.width;

		float screenAspect = _scaler.referenceResolution.y / _scaler.referenceResolution.x;

		float adaptMultiplier = windowAspect / screenAspect;

		// The multiplier only ever enlarges the size. With a 1080x1920 reference and a 1080x2400
		// window, 2.22 / 1.78 gives 1.25 and a size of 320; a wider window keeps 256.
		_camera.orthographicSize = _baseCameraSize * Mathf.Max (1.0f, adaptMultiplier);
	}
}
