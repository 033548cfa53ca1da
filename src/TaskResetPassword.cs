using UnityEngine;

public class TaskResetPassword : Task
{
    private const string URL_RESET_PASSWORD = "pinet-account-reset.php";
    public const string TYPE = "TaskResetPassword";

    public TaskResetPassword(string email)
    {
        Init();
        // Init must come first because it creates the fields dictionary.
        SetRequestFields(new string[] { email });
    }

    /// <summary>
    /// Gets url related to the type of webpage
    /// </summary>
    protected override string PageURL
    {
        get { return URL_RESET_PASSWORD; }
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
        using (TimedLock.Lock(_syncRoot))
        {
            fields.Add("email", input[0]);
        }
    }

    protected override void HTTPUnauthorized()
    {
        // A 401 clears the stored user and refreshes it instead of asking for a relog. A null user
        // is left alone.
        if (user != null)
        {
            user.Clear();
            GameManager.Instance.ObjectRefreshSet(user);
        }
    }

    protected override void HTTPSuccess()
    {
        ServerResponse msg = new ServerResponse();
        msg.PINetDecodeData(data, dataEncoding);
        GameManager.Instance.MessageRefresh(msg);        
    }
}
