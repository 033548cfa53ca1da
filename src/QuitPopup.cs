using UnityEngine;

/// <summary>
/// "Quit" popup: confirming quits the application.
/// </summary>
public class QuitPopup : PopupBehaviour
{
    public override void OnConfirm()
    {
        Application.Quit();
        Close();
    }
}
