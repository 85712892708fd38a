/*
 * Base popup that hands showing and closing to PopupDisplayer.Instance. Close does nothing when
 * AllowClosing is false or no displayer exists. Otherwise it runs OnClose, which fires
 * OnCloseCallback, and then asks the displayer to remove the popup.
 */
using UnityEngine;
using UnityEngine.Events;

public class Popup : MonoBehaviour
{
    public bool hidden;
    public bool closed;

    protected bool _allowClosing = true;
    public virtual bool AllowClosing { get { return _allowClosing; } set { _allowClosing = value; } }
    public UnityEvent OnCloseCallback;

    public virtual void ShowPopup()
    {
        PopupDisplayer.Instance.DisplayPopup(this);
    }

    public virtual void BackButtonAction()
    {
        Close();
    }

    public virtual void Close()
    {
        if (AllowClosing && PopupDisplayer.Instance != null)
        {
            OnClose();
            PopupDisplayer.Instance.ClosePopup(this);
        }
    }

    protected virtual void OnClose()
    {
        if(OnCloseCallback != null)
        {
            OnCloseCallback.Invoke();
        }
    }
}
