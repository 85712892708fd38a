/*
 * Debug tool. It loads the card whose id is typed into an input field into a card panel, and saves
 * a render texture as a PNG one folder above the data path.
 */
using UnityEngine;
using WelriTra;

public class ScreenShot : MonoBehaviour {
	static int sshotnum ;
	public RenderTexture texture;
	public UnityEngine.UI.InputField _cardLevelIdInput;

	public CardInfoPanel card;

	public void LoadCard() {
		// Logs in and refreshes the collection first, ignoring both error arguments. int.Parse
		// throws if the input is not a whole number.
		ServerConnection.LoginAndGetPlayerInfo (null, null, (err) => {
			ServerConnection.RefreshPlayerCollection (error => {
				int id = int.Parse(_cardLevelIdInput.text);
				WelriTra.Data.PlayerCardLevel cardLevel = WelriTra.Data.PlayerCardLevel.CreateTemporary(id);
				if(cardLevel.CardLevel == null) {
					Debug.LogError("Card not found");
					return;
				}
				card.UpdateForCard(cardLevel);
			});
		});
	}

	public void TakeScreenshot() {
		// A static counter plus a random suffix from 0 to 1023 makes file names less likely to
		// collide, e.g. screenshot_3_517.png.
		int  tempnum = sshotnum++;
		Texture2D mytexture = new Texture2D (texture.width, texture.height, TextureFormat.ARGB32, false);
		// ReadPixels copies from the active render texture, so this texture must be made active
		// first.
		RenderTexture.active = texture;
		mytexture.ReadPixels (new Rect (0, 0, texture.width, texture.height), 0, 0);
		mytexture.Apply ();
		byte[] bytes = mytexture.EncodeToPNG();
		System.IO.File.WriteAllBytes(Application.dataPath + "/../screenshot_"+tempnum+"_"+Random.Range(0,1024)+".png", bytes);
	}
}
