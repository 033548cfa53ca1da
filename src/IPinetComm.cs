/// <summary>
/// A form that talks to the pinet server.
/// </summary>
public interface IPinetComm
{
    void Connect();
    void CreateAccount();
    void ResetPassword();
}
