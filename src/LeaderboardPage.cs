/*
 * Shows the in-game leaderboard in an embedded web view that is laid over the area of
 * _webviewRect. When the page reports its show has finished, margins are measured from
 * screen-space corners, the web view is initialised, the leaderboard URL with the escaped user
 * identifier is loaded, and the visible flag is set. Update then pushes that flag to the web view
 * each frame it differs, so hiding only has to clear the flag.
 */
using WelriTra;
using UnityEngine;
using UnityEngine.EventSystems;

public class LeaderboardPage : MonoBehaviour, IShowFinishedEvent, IHideStartedEvent, IDisplayEvent {
	[SerializeField]
	private WebViewObject _webView;
	[SerializeField]
	private RectTransform _webviewRect;

	private bool _shouldBeVisible = false;

	/// <summary>
	/// Returns (left, top, right, bottom) as screen-pixel distances from each edge of the root
	/// RectTransform to the same edge of _webviewRect. GetWorldCorners puts bottom-left at index 0
	/// and top-right at index 2. For example, with the root spanning x 0..1080 and the view
	/// spanning x 40..1040, left and right are both 40.
	/// </summary>
	private Vector4 CalculateMargins() {
		var mainScreen = _webviewRect.root.GetComponent<RectTransform>();
		Vector3[] mainScreenCorners = new Vector3[4];
		mainScreen.GetWorldCorners(mainScreenCorners);
		Vector3[] webviewCorners = new Vector3[4];
		_webviewRect.GetWorldCorners(webviewCorners);

		Vector3 mainScreenBL = Camera.main.WorldToScreenPoint(mainScreenCorners[0]);
		Vector3 mainScreenTR = Camera.main.WorldToScreenPoint(mainScreenCorners[2]);

		Vector3 viewBL = Camera.main.WorldToScreenPoint(webviewCorners[0]);
		Vector3 viewTR = Camera.main.WorldToScreenPoint(webviewCorners[2]);

		float webviewLeftMargin = viewBL.x - mainScreenBL.x;
		float webviewTopMargin = mainScreenTR.y - viewTR.y;
		float webviewRightMargin = mainScreenTR.x - viewTR.x;
		float webviewBottomMargin = viewBL.y - mainScreenBL.y;

		return new Vector4(webviewLeftMargin, webviewTopMargin, webviewRightMargin, webviewBottomMargin);
	}
	
	private void Update() {
		// SetVisibility is called only when the web view's state differs from the flag, not on
		// every frame.
		if (_webView.GetVisibility() != _shouldBeVisible) {
			_webView.SetVisibility(_shouldBeVisible);
		}
	}

	private const string USER_AGGENT = "Mozilla/5.0 (iPhone; CPU iPhone OS 7_1_2 like Mac OS X) AppleWebKit/537.51.2 (KHTML, like Gecko) Version/7.0 Mobile/11D257 Safari/9537.53";
	
	void IShowFinishedEvent.ShowFinished() {
		Vector4 margins = CalculateMargins();
		print(margins);
		
		_webView.Init(null, false, USER_AGGENT, null, null, false);
		_webView.LoadURL("https://game.example/index.php?action=leaderboard_in_game&user=" + WWW.EscapeURL(ServerConnection.EmailOrUsername));
		// The flag is set here, and Update shows the web view on its next frame.
		_shouldBeVisible = true;
		// The float margins are truncated to whole pixels.
		_webView.SetMargins((int)margins.x, (int)margins.y, (int)margins.z, (int)margins.w);
	}

	void IHideStartedEvent.HideStarted() {
		// Only the flag changes here; the web view is hidden in the next Update.
		_shouldBeVisible = false;
	}
}
