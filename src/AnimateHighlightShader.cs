/*
 * Gives every Renderer and UI Graphic under this object, inactive ones included, one shared copy
 * of the material in Awake, so Set drives _HighlightAmount on all of them at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimateHighlightShader : MonoBehaviour
{
	[SerializeField]
	private Material _material;

	private Material _instantiatedMaterial;

	private void Awake()
	{
        _instantiatedMaterial = Instantiate(_material);
		gameObject.GetComponentsInChildren<Renderer>(true).ForEach(r => r.material = _instantiatedMaterial);
		gameObject.GetComponentsInChildren<Graphic>(true).ForEach(g => g.material = _instantiatedMaterial);
	}
	
    public void Set(float highlight)
    {
        // Before Awake has made the copy, Set does nothing.
        if(_instantiatedMaterial != null)
        {
            _instantiatedMaterial.SetFloat("_HighlightAmount", highlight);
        }   
	} 
}
