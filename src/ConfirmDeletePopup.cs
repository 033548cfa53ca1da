using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Confirm Delete" popup: asks the current screen's IDeletable what to delete.
/// </summary>
public class ConfirmDeletePopup : PopupBehaviour
{
    private IDeletable Deletable
    {
        get { return ContentHandler.Instance.CurrentScreen.GetComponent<IDeletable>(); }
    }

    private void Start()
    {
        GetComponentInChildren<Text>().text = Deletable.GetDeleteMessage();
    }

    public override void OnConfirm()
    {
        Deletable.ExecuteDelete();
        Close();
    }

    public override void OnCancel()
    {
        Deletable.CancelDelete();
        Close();
    }
}
