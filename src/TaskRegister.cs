/*
 * Task that posts new-account details to the registration page and, on a 200, decodes the server
 * response and hands it to GameManager. A 401 falls through to the base handler, which does
 * nothing.
 */
using UnityEngine;

public class TaskRegister : Task
{
    private const string URL_REGISTER = "pinet-account.php";
    public const string TYPE = "TaskRegister";

    private bool authenticationOK;
    

    private string _email = string.Empty;
    private string _password = string.Empty;
    private string _firstName = string.Empty;
    private string _lastName = string.Empty;

    public TaskRegister(string email, string password, string firstName, string lastName)
    {
        Init();
        SetRequestFields(new string[] { email, password, firstName, lastName });
    }

    /// <summary>
    /// Gets url related to the type of webpage
    /// </summary>
    protected override string PageURL
    {
        get { return URL_REGISTER; }
    }

    /// <summary>
    /// Gets the type of the task
    /// </summary>
    public override string TaskType
    {
        get { return TYPE; }
    }

    /// <summary>
    /// Give the request fields
    /// </summary>
    /// <param name="input"></param>
    protected override void SetRequestFields(string[] input)
    {
        // Expects four entries in the order email, password, first name, last name; fewer throws
        // IndexOutOfRangeException.
        _email = input[0];
        _password = input[1];
        _firstName = input[2];
        _lastName = input[3];

        using (TimedLock.Lock(_syncRoot))
        {
            fields.Add("email", _email);
            fields.Add("password", _password);
            fields.Add("firstname", _firstName);
            fields.Add("lastname", _lastName);
        }
    }

    protected override void HTTPSuccess()
    {
        ServerResponse msg = new ServerResponse();
        msg.PINetDecodeData(data, dataEncoding);
        // Unlike TaskLogin, no user data is updated here; only the decoded message is forwarded,
        // and its code is left for its receivers to judge.
        GameManager.Instance.MessageRefresh(msg);
    }
}
