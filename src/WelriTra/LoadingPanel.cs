/*
 * Switches a loading indicator child on or off and can fade the whole panel away. Hide starts the
 * fade only while that child is active and this component is enabled. The fade runs on the panel's
 * CanvasGroup and then deactivates the panel's GameObject.
 */
using UnityEngine;
using System.Collections;

namespace WelriTra
{
    public class LoadingPanel : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _loading;

        public void ShowLoading()
        {
            if (this != null)
            {
                _loading.gameObject.SetActive(true);
            }
        }

        public void ShowPlay()
        {
            if (this != null)
            {
                _loading.gameObject.SetActive(false);
            }
        }

        public void Hide()
        {
            if (this != null && this.isActiveAndEnabled && _loading.gameObject.activeSelf)
            {
                StartCoroutine(FadeOut());
            }
        }

        IEnumerator FadeOut()
        {
            // Expects a CanvasGroup on this same GameObject. Raycasts are blocked from the first
            // frame so the fading panel stops catching clicks.
            var group = GetComponent<CanvasGroup>();
            group.blocksRaycasts = false;

            while (group.alpha > 0f)
            {
                // Alpha drops by 0.1 each frame, so starting from 1 it reaches 0 after ten frames.
                group.alpha = Mathf.MoveTowards(group.alpha, 0f, 0.1f);
                yield return null;
            }

            gameObject.SetActive(false);
        }
    }
}
