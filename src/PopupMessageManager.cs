/*
 * Static helpers that create info popups through the PopupDisplayer singleton and return the popup
 * for further setup.
 */
using System;
using UnityEngine;

public static class PopupMessageManager
{
    /// <summary>
    /// Calls PopupDisplayer.Instance directly, so the displayer must exist; close-button visibility
    /// is set after creation.
    /// </summary>
    public static PopupInfo ShowPopupMessage(string message, bool hasOkButton = true, Action callback = null)
    {
        PopupInfo newPopup = PopupDisplayer.Instance.NewInfoPopup(message, callback);
        newPopup.ShowCloseButton = hasOkButton;
        return newPopup;
    }

    public static PopupInfo NewInfoPopup(string message, bool isError = false)
    {
        // With no displayer, this logs the message as an error and returns null, so callers must
        // handle null.
        if (PopupDisplayer.Instance == null)
        {
            Debug.LogError("Failed to display message popup: " + message);
            return null;
        }
        return PopupDisplayer.Instance.NewInfoPopup(message, null, isError);
    }
}
