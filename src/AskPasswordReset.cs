using UnityEngine;

public class AskPasswordReset : FieldValidation, IPinetComm, IRefresher
{
    /// <summary>
    /// Last server response. It stays null until one arrives, which selects the LOGIN_FAIL fallback
    /// in DisplayGenericErrorMessage.
    /// </summary>
    private ServerResponse serverResponse;

    //ABSTRACT : FORM FILLING VALIDATION -------------------------
    private void Awake()
    {
        // Prefills the email with the current user's login. Awake runs before Start calls
        // InitFieldSetup.
        email.text = GameManager.Instance.User.Login;        
        sectionTitle.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.TITLE_RESET);
    }

    /// <summary>
    /// Start method
    /// </summary>
    private void Start()
    {
        InitFieldSetup();
    }

    /// <summary>
    /// Function to call for generating request to server
    /// </summary>
    public override void RequestToServer()
    {
        ResetPassword();
    }

    /// <summary>
    /// Set the connection error to display if something goes wrong
    /// </summary>
    public override void DisplayGenericErrorMessage()
    {
        if (serverResponse != null)
        {
            requestError.text = CFMessages.Instance.GetMessageByCodeNumber(serverResponse.Code);
        }
        else
        {
            requestError.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.LOGIN_FAIL);
        }
    }

    #region IMPLEMENTED BY INTERFACE

    public void RefreshAll()
    {

    }

    public void RefreshObject(object obj)
    {

    }

    /// <summary>
    /// Process response received from Pinet Server
    /// </summary>
    /// <param name="msg"></param>
    public void GetServerResponse(ServerResponse msg)
    {
        serverResponse = msg;
        // Success and EmailSent are treated alike, and the popup always uses the Success message
        // text, whichever code arrived.
        if (msg.Code == (int)ServerResponse.ErrorCodes.Success || msg.Code == (int)ServerResponse.ErrorCodes.EmailSent)
        {
            PopupHandler.Instance.Display("Password Reset", CFMessages.Instance.GetMessageByCodeNumber((int)ServerResponse.ErrorCodes.Success));
        }
        else
        {
            requestError.text = CFMessages.Instance.GetMessageByCodeNumber(msg.Code);
        }
    }
    #endregion

    public void Connect()
    {

    }

    public void CreateAccount()
    {

    }

    public void ResetPassword()
    {
        PinetCommunication.Instance.RequestResetPassword(email.text);
    }
}
