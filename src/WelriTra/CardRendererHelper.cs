/*
 * Wraps a texture in a new sprite and gives it to a card renderer.
 */
namespace WelriTra {
	public static class CardRendererHelper {
		public static void SetSprite(ICardRenderer cardRenderer, UnityEngine.Texture2D tex2D) {
			if (cardRenderer != null) {
				// Unity's == reports a destroyed object as null, so destroyed component renderers
				// are skipped. Renderers that are not Unity objects only need the first null
				// check.
				if ( (!(cardRenderer is UnityEngine.Object)) || !((UnityEngine.Object)cardRenderer == null) ) {
					cardRenderer.SetSprite(Tools.SpriteHelper.CreateSprite(tex2D));
				}
			}
		}
	}
}
