/*
 * Counts pending texture loads and runs one done callback when the count returns to zero. Each
 * GetTextureCallbackFunc call adds one to the count and returns a wrapper that forwards the
 * texture, subtracts one and fires the done callback at zero or below. RunCallbackIfEmpty covers
 * the case where no wrapper was requested.
 */
using System;
using UnityEngine;

namespace WelriTra.Data
{
    public class TextureCounterHelper
    {
        private int pendingImagesCount;
        private Action doneCallback;

        public TextureCounterHelper(Action doneCallback = null)
        {
            this.pendingImagesCount = 0;
            this.doneCallback = doneCallback;
        }

        public Action<Texture2D> GetTextureCallbackFunc(Action<Texture2D> textureLoadedCallback)
        {
            this.pendingImagesCount++;

            // Request every wrapper before any load finishes. If one completes while the count is
            // still 1, the done callback runs then and runs again at the next zero.
            return delegate (Texture2D t)
            {
                textureLoadedCallback(t);
                this.pendingImagesCount--;
                if (this.pendingImagesCount <= 0 && this.doneCallback != null)
                {
                    this.doneCallback();
                }
            };
        }

        public void RunCallbackIfEmpty()
        {
            if (this.pendingImagesCount == 0 && this.doneCallback != null)
            {
                this.doneCallback();
            }
        }
    }
}
