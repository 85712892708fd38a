/*
 * Writes the vertical obliqueness into the main camera's projection matrix every frame, in edit
 * mode too, and restores the default projection when disabled.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraObliqueFrustum : MonoBehaviour {
	[SerializeField]
	[Range(-1f, 1f)]
	private float _verticalObliqueness;

	void Update () {
		SetObliqueness(0, _verticalObliqueness);
	}

	void SetObliqueness(float horizObl, float vertObl) {
		Matrix4x4 mat = Camera.main.projectionMatrix;
		mat[0, 2] = horizObl;
		mat[1, 2] = vertObl;
		Camera.main.projectionMatrix = mat;
	}

	void OnDisable()
	{
		Camera.main.ResetProjectionMatrix();
	}
}
