using UnityEngine;
using System.Collections;

/// <summary>
/// Sends the account requests to the pinet server and tells the forms how a login ended.
/// </summary>
public class PinetCommunication : Singleton<PinetCommunication>
{
    public delegate void UserLogin();
    public static event UserLogin OnLoginSuccess;
    public static event UserLogin OnLoginFail;

    /// <summary>
    /// Starts the login; OnLoginSuccess or OnLoginFail is raised once the server has answered.
    /// </summary>
    public void Connect(string email, string password)
    {
        TaskLogin task = GameManager.Instance.User.StartAuthentication(email, password);
        StartCoroutine(WaitLogin(task));
    }

    public void RequestAccountCreation(string email, string password, string firstName, string lastName)
    {
        GameManager.Instance.AddNewTask(new TaskRegister(email, password, firstName, lastName));
    }

    public void RequestResetPassword(string email)
    {
        GameManager.Instance.AddNewTask(new TaskResetPassword(email));
    }

    /// <summary>
    /// The outcome goes through CallMethod, so it comes after the refreshes the task queued.
    /// </summary>
    private IEnumerator WaitLogin(TaskLogin task)
    {
        yield return new WaitUntil(() => task.IsFinished || task.IsCanceled);
        GameManager.Instance.CallMethod(() =>
        {
            UserLogin handler = GameManager.Instance.User.IsAuthenticated ? OnLoginSuccess : task.IsFinished ? OnLoginFail : null;
            if (handler != null)
            {
                handler();
            }
        });
    }
}
