using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Token Expired Relog" popup: confirming takes the user to the Login screen.
/// </summary>
public class PopupRelog : PopupBehaviour
{
    public Text instructionsText;

    public void SetInstructionsText(string text)
    {
        instructionsText.text = text;
    }

    public void Init(Task task)
    {
    }

    public override void OnConfirm()
    {
        ContentHandler.Instance.LoadContent(ContentHandler.LOGIN_SCREEN);
        Close();
    }
}
