/*
 * Builds sprites from a texture or an image file; the sprite covers the whole texture, is centred,
 * and uses the texture width as pixels per unit, so it is one unit wide.
 */
using UnityEngine;

namespace Tools {
  static public class SpriteHelper
  {
    static public Sprite CreateSprite(Texture2D tex2D)
    {
      Sprite res = null;

      if(tex2D != null)
      {
        res = Sprite.Create(tex2D, new Rect(0, 0, tex2D.width, tex2D.height), new Vector2(0.5f, 0.5f), tex2D.width);
      }

      return res;
    }
    
    static public Sprite CreateSpriteFromFile(string pathname)
    {
      // A null path or missing file gives null without reading.
      if(pathname != null && System.IO.File.Exists(pathname))
      {
        byte[] texData = System.IO.File.ReadAllBytes(pathname);
        Sprite res = CreateSprite(TextureHelper.CreateTextureFromData(texData));
        if(res != null)
          res.name = System.IO.Path.GetFileNameWithoutExtension(pathname);
        return res;
      }
      
      return null;
    }
  }
}
