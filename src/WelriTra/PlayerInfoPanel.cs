/*
 * Shows the pending-claims badge when player info exists and has at least one pending claimable.
 * The check runs every frame, and Start runs it once early so the badge is set before the first
 * Update.
 */
namespace WelriTra
{
    using UnityEngine;

    public class PlayerInfoPanel : MonoBehaviour
    {
        [SerializeField] private RectTransform _pendingClaimsBadge;

        private void Start()
        {
            Update();
        }

        private void Update()
        {
            var badgeVisible = ServerConnection.PlayerInfo!=null && ServerConnection.PlayerInfo.PendingClaimables>0;
            _pendingClaimsBadge.gameObject.SetActive(badgeVisible);
        }
    }
}
