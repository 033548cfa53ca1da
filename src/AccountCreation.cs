using UnityEngine;

public class AccountCreation : FieldValidation, IPinetComm, IRefresher
{
    //ABSTRACT : FORM FILLING VALIDATION -------------------------

    /// <summary>
    /// Function to call for generating request to server
    /// </summary>
    public override void RequestToServer()
    {
        CreateAccount();
    }



    //SERVER RESPONSES -------------------------

    /// <summary>
    /// Login succeeded, save the user and load the selection menu
    /// </summary>
    public void LoginSuccess()
    {
        SaveManager.Instance.SaveNewUser(GameManager.Instance.User);
        ContentHandler.Instance.LoadContent("Selection Menu");
    }
    /// <summary>
    /// Login failed, show message
    /// </summary>
    public void LoginFail()
    {
        requestError.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.LOGIN_FAIL);
    }

    /// <summary>
    /// Triggers connection to server to log in
    /// </summary>
    public void Connect()
    {
        PinetCommunication.Instance.Connect(email.text, password.text);
    }

    /// <summary>
    /// Send a server request to create new account
    /// </summary>
    public void CreateAccount()
    {
        PinetCommunication.Instance.RequestAccountCreation(email.text, password.text, firstName.text, lastName.text);
    }

    public void ResetPassword()
    {

    }

    #region IMPLEMENTED BY INTERFACE 

    public void RefreshAll()
    {

    }

    public void RefreshObject(object obj)
    {

    }

    public void GetServerResponse(ServerResponse msg)
    {
        //if success, log in with the new account
        if (msg.Code == (int)ServerResponse.ErrorCodes.Success)
        {
            Connect();
        }
        //show popup to validate account by email
        else if (msg.Code == (int)ServerResponse.ErrorCodes.EmailSent)
        {
            PopupHandler.Instance.Display("Account Activation",CFMessages.Instance.GetMessageByCodeNumber(msg.Code));
        }
        else
        {
            // Any other code shows its message inline on the form instead of in a popup.
            requestError.text = CFMessages.Instance.GetMessageByCodeNumber(msg.Code);
        }
    }

    #endregion

    private void Start()
    {
        InitFieldSetup();
        sectionTitle.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.TITLE_CREATE_ACC);
    }

    #region RECEPTION DES MESSAGES SERVEUR -------------------------

    void OnEnable()
    {
        // Subscribed only while enabled, so a disabled form never reacts to login events.
        PinetCommunication.OnLoginSuccess += new PinetCommunication.UserLogin(LoginSuccess);
        PinetCommunication.OnLoginFail += new PinetCommunication.UserLogin(LoginFail);
    }

    void OnDisable()
    {
        // Removing a newly built delegate still works because delegates compare equal by target
        // and method, matching the one added in OnEnable.
        PinetCommunication.OnLoginSuccess -= new PinetCommunication.UserLogin(LoginSuccess);
        PinetCommunication.OnLoginFail -= new PinetCommunication.UserLogin(LoginFail);
    }
    #endregion
}
