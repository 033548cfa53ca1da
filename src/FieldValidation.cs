using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;

/// <summary>
/// Base of the account forms: checks the fields the form has before sending its request.
/// A form leaves the fields it does not have null.
/// </summary>
public abstract class FieldValidation : MonoBehaviour
{
    private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public InputField email;
    public InputField password;
    public InputField firstName;
    public InputField lastName;
    public Text requestError;
    public Text sectionTitle;

    public void InitFieldSetup()
    {
        requestError.text = string.Empty;
    }

    /// <summary>
    /// Submit handler: sends the request only when every field of the form is filled and the
    /// email looks like one.
    /// </summary>
    public void OnSubmitClicked()
    {
        requestError.text = string.Empty;
        bool valid = IsFilled(email) && IsFilled(password) && IsFilled(firstName) && IsFilled(lastName)
            && (email == null || emailPattern.IsMatch(email.text));
        if (valid)
        {
            RequestToServer();
        }
        else
        {
            DisplayGenericErrorMessage();
        }
    }

    private static bool IsFilled(InputField field)
    {
        return field == null || !string.IsNullOrEmpty(field.text.Trim());
    }

    public abstract void RequestToServer();

    public virtual void DisplayGenericErrorMessage()
    {
        requestError.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.FORM_INVALID);
    }
}
