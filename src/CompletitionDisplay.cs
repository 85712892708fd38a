/*
 * Builds a row of Count images under _root and shows the first Completed of them with the on
 * sprite. Clicking an image that has a Button sets completion up to and including it, rebuilds the
 * row and reports the clicked index through _onSelect.
 */
using UnityEngine;
using UnityEngine.UI;

public class CompletitionDisplay : MonoBehaviour {

	private int _count,_completed;

	[SerializeField]
	private Transform _root;

	[SerializeField]
	private Image _prefab;

	[SerializeField]
	private Sprite _onSprite,_offSprite;

    public UnityEventWithInt _onSelect;

	private Image[] _images;

	public int Count {
		get {
			return _count;
		}
		// Does not rebuild the row; call UpdateDisplay afterwards.
		set {
			_count = value;
		}
	}

	public int Completed {
		get {
			return _completed;
		}
		set {
			_completed = value;
			UpdateCompletition ();
		}
	}

	public void UpdateCompletition(){

		// Before the first UpdateDisplay there are no images to repaint.
		if (_images == null)
			return;

		for (int i = 0; i < _images.Length; ++i) {
			var image = _images [i];
			var selected = i < _completed;
			image.sprite = selected ? _onSprite : _offSprite;
		}
	}

	public void UpdateDisplay(){
		
		_root.DestroyAllChildren ();

		_images = new Image[_count];

		for (int i = 0; i < _count; ++i) {
			var image = Instantiate ();

			_images [i] = image;

			InitializeButton (i, image);
		}

		UpdateCompletition ();
	}

	Image Instantiate(){
		var image = Instantiate<Image> (_prefab);
		image.transform.SetParent (_root, false);
		return image;
	}

	void InitializeButton(int i, Image image){
		var button = image.GetComponent<Button> ();
		if (button != null) {
			// C# for-loop closures share one variable, so each listener needs its own copy of the
			// index.
			var copy = i;
			button.onClick.AddListener (() => {
				OnClick (copy);
			});
		}
	}

	void OnClick(int index){
		// Clicking the third image (index 2) sets completed to 3, lighting images 0 to 2.
		_completed = index + 1;
		UpdateDisplay ();

		_onSelect.Invoke (index);
	}
}
