/*
 * Builds Unity textures from raw encoded image bytes or from a file on disk, and returns null
 * instead of a texture when the input is null, empty or the file is absent. The file route reads
 * the bytes, passes them through the byte loader, and then names the texture after the file.
 */
using UnityEngine;
using System.IO;

namespace Tools
{
    public static class TextureHelper
    {
        public static Texture2D CreateTextureFromData(byte[] bytes)
        {
            Texture2D texture = null;
            if (bytes != null && bytes.Length > 0)
            {
                // LoadImage resizes the texture to the decoded image's dimensions, and passing
                // true drops the CPU-side copy after upload, so the pixels cannot be read back
                // afterwards.
                texture = new Texture2D( 2, 2 );
                texture.LoadImage( bytes, true );
            }
            return texture;
        }

        public static Texture2D CreateTextureFromFile(string pathname)
        {
            if (pathname != null && File.Exists( pathname ))
            {
                byte[] downloadedBytes = File.ReadAllBytes( pathname );
                if (downloadedBytes == null)
                {
                    return null;
                }

                Texture2D tex = CreateTextureFromData( downloadedBytes );
                if (tex == null)
                {
                    return null;
                }
                // The directory and extension are stripped, e.g. "Textures/hero.png" becomes
                // "hero".
                tex.name = Path.GetFileNameWithoutExtension( pathname );                
                return tex;
            }
            return null;
        }
    }
}
