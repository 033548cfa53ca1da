/*
 * Task that posts an email and password to the login page. On a 200 it decodes a server response
 * and forwards it to GameManager, and on the success code it copies the returned id and names into
 * the current user.
 */
using UnityEngine;

public class TaskLogin : Task
{
    private const string URL_LOGIN = "pinet-connexion.php";
    public const string TYPE = "TaskLogin";

    public TaskLogin(string email, string password)
    {
        Init();
        SetRequestFields(new string[] { email, password });
    }

    /// <summary>
    /// Gets url related to the type of webpage login
    /// </summary>
    protected override string PageURL
    {
        get { return URL_LOGIN; }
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
        // The lock guards the fields dictionary with _syncRoot, which is static and so shared by
        // every Task instance.
        using (TimedLock.Lock(_syncRoot))
        {
            fields.Add("login", input[0]);
            fields.Add("mdp", input[1]);
        }
    }

    protected override void HTTPUnauthorized()
    {

    }
    protected override void HTTPSuccess()
    {
        ServerResponse msg = new ServerResponse();
        msg.PINetDecodeData(data, dataEncoding);
        // The message is forwarded before its code is checked, so listeners receive every decoded
        // response, failures included.
        GameManager.Instance.MessageRefresh(msg);

        if (msg.Code == (int)ServerResponse.ErrorCodes.Success)
        {
            if (user != null)
            {
                user.Id = msg.ReturnObject.Id;
                user.FirstName = msg.ReturnObject.FirstName;
                user.LastName = msg.ReturnObject.LastName;

                GameManager.Instance.ObjectRefreshSet(user);
            }
        }
        else if (msg.Code == (int)ServerResponse.ErrorCodes.NotActive)
        {
            Debug.Log("Not activated");
        }        
    }
}
