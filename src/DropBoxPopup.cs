/*
 * Popup whose cancel closes it and whose confirm does nothing.
 */
using UnityEngine;

public class DropBoxPopup : PopupBehaviour {

    public override void OnConfirm()
    {
        // --- Nothing here ---
    }

    public override void OnCancel()
    {
        Close();
    }
}
