using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Token Expired Relog" popup: confirming takes the user to the Login screen.
/// </summary>
public class PopupRelog : PopupBehaviour
{
    public Text instructionsText;

    /// <summary>
    /// The task that met the expired token.
    /// </summary>
    private Task expiredTask;

    public void SetInstructionsText(string text)
    {
        instructionsText.text = text;
    }

    public void Init(Task task)
    {
        expiredTask = task;
    }

    public override void OnConfirm()
    {
        ContentHandler.Instance.LoadContent(ContentHandler.LOGIN_SCREEN);
        Close();
    }
}
