using UnityEngine;

/// <summary>
/// Base of the popups: confirm and cancel close it unless a popup overrides them.
/// </summary>
public class PopupBehaviour : MonoBehaviour
{
    public virtual void OnConfirm()
    {
        Close();
    }

    public virtual void OnCancel()
    {
        Close();
    }

    /// <summary>
    /// Destroys the popup and raises PopupHandler.OnPopupClose.
    /// </summary>
    public void Close()
    {
        Destroy(gameObject);
        PopupHandler.NotifyPopupClosed();
    }
}
