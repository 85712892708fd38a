using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Pulses an Image's alpha between _alphaMin and its starting alpha.
/// </summary>
public class AnimTransparencyEffect : MonoBehaviour 
{
	//--------------------------------------------------------------------------------------------
	// VARIABLE DECLARARION:


	public float 	_alphaMin;
	public float 	_cycleDuration = 1;	// Default is 1 second

	
	private Image 	_targetImage;		// Transparency change this image 
	private Color 	_startColor;
	private float 	_startTime;

	//--------------------------------------------------------------------------------------------
	// FUNCTION:

	// Use this for initialization
	void Awake () 
	{
		_targetImage = this.GetComponent<Image>();
	}

	void Start()
	{
		_startColor = _targetImage.color;
	}

	void OnEnable()
	{
		// The pulse phase restarts each time the object is enabled.
		_startTime = Time.time;
	}

	// Update is called once per frame
	void Update () 
	{
		Color color = _startColor;
		// A full fade cycle lasts 2 * _cycleDuration; with the default 1 it is two seconds. The
		// sine is remapped from -1..1 to 0..1.
		color.a = Mathf.Lerp( _alphaMin, _startColor.a, Mathf.Sin( (Time.time - _startTime) * (1.0f / _cycleDuration) * Mathf.PI ) * 0.5f + 0.5f );
		_targetImage.color = color;

	}
}
