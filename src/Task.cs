using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;

/// <summary>
/// Base class for the tasks that compose the synchronization queue
/// </summary>
public class Task
{
    /// <summary>
    /// Url specific to the task
    /// </summary>
    protected virtual string PageURL
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// The Type of the task, defined by its children
    /// </summary>
    public virtual string TaskType
    {
        get
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Static, so every task instance shares one lock. Holding it in one task blocks property
    /// access on all other tasks.
    /// </summary>
    protected static readonly object _syncRoot = new object();

    protected int _tryCount = 0;
    public int TryCount
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _tryCount;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _tryCount = value;
            }
        }
    }

    protected DateTime _lastTimeTry = DateTime.MinValue;
    public DateTime LastTimeTry
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _lastTimeTry;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _lastTimeTry = value;
            }
        }
    }

    protected bool _isFinished = false;
    public bool IsFinished
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _isFinished;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _isFinished = value;
            }
        }
    }
    protected bool _isCanceled = false;
    public bool IsCanceled
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _isCanceled;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _isCanceled = value;
            }
        }
    }

    protected string _message = string.Empty;
    public string Message
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _message;
            }
        }
    }

    protected float _progress = 0f;
    public float Progress
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _progress;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _progress = value;
            }
        }
    }

    protected string _errorMessage = string.Empty;
    public string ErrorMessage
    {
        get
        {
            using (TimedLock.Lock(_syncRoot))
            {
                return _errorMessage;
            }
        }
        set
        {
            using (TimedLock.Lock(_syncRoot))
            {
                _errorMessage = value;
            }
        }
    }

    protected string _type;

    /// <summary> Task common attributes </summary>
    protected string lang = string.Empty;
    protected pi_config _config;
    protected pi_user user;
    protected bool connectionSuccess;
    protected bool requestSuccess;
    protected pinet connection;
    protected Dictionary<string,string> fields;

    /// <summary> Task connection attributes </summary>
    protected int status;
    protected Stream data;
    protected Encoding dataEncoding;

    /// <summary>
    /// Execute the request object, set the parameters of the connection object
    /// </summary>
    /// <returns>True if the opening connnection was a success</returns>
    public bool Execute()
    {
        using (TimedLock.Lock(_syncRoot))
        {
            // Full address is the configured main URL followed by the subclass PageURL, e.g.
            // MainUrl + "pinet-manual.php".
            connection = new pinet(_config.Web.MainUrl + PageURL, _config.Web.ProxyUrl);
        }

			
        // Secure connection making here
        try
        {
			
            // The POST runs outside the lock, so a slow request does not block other tasks'
            // property reads.
            connectionSuccess = connection.HTTPPost(fields, out status, out data, out dataEncoding, user, lang, null);
            Debug.Log("____STATUS: " + status);
        }
        catch (Exception ex)
        {
            // Exceptions are only logged. connectionSuccess keeps its previous value, false on a
            // first attempt.
            Debug.Log(ex);
        }

        using (TimedLock.Lock(_syncRoot))
        {
            if (connectionSuccess)
            {
                ReadStatus();
            }
            else if (TryCount == GameManager.MAX_TRY)
            {
                HTTPFail(ShouldShowConnectionErrors());
            }
        }

        return connectionSuccess;
    }

    public bool ShouldShowConnectionErrors()
    {
        // Only these four task types show connection errors. Others, such as TaskGetManuals, fail
        // silently.
        return this is TaskRegister || this is TaskResetPassword || this is TaskDownloadManual || this is TaskLogin;
    }

    /// <summary>
    /// Gets all configurations for the connection at once
    /// </summary>
    protected void Init()
    {
        _config = new pi_config("config");

        // The config is written back only when loading succeeded.
        if (_config != null && _config.LoadConfig())
            _config.SaveConfig();
			
        user = GameManager.Instance.User;
        using (TimedLock.Lock(_syncRoot))
        {
            fields = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Process the returned status on different responses
    /// </summary>
    protected void ReadStatus()
    {
        // Only 200 and 401 get handling. Any other status still marks the task finished, with
        // requestSuccess left false.
        if (status == 200)
        {
            Debug.Log("Success.");
            requestSuccess = true;
            HTTPSuccess();
        }
        else if (status == 401)
        {
            Debug.Log("Unauthorized.");
            HTTPUnauthorized();
        }
        // The caller already holds _syncRoot, so the field is written directly rather than through
        // IsFinished.
        _isFinished = true;
    }
    /// <summary>
    /// If Fail, ask the GameManager to show the connection error popup
    /// Verbose : if the popup will be shown
    /// </summary>
    protected void HTTPFail(bool isVerbose)
    {
        if (isVerbose)
        {
            // The popup is requested through GameManager.CallMethod rather than displayed from the
            // task itself.
            GameManager.Instance.CallMethod(NotifyConnectionFailed);
        }
    }

    protected void NotifyConnectionFailed()
    {
        PopupHandler.Instance.Display("Notification Generic", CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.ERROR_CONNECTING_TO_SERVER));
    }


    /// <summary>
    /// Shows the popup asking the user to log in again
    /// </summary>
    protected void ShowRelogPopup()
    {
        GameObject popup = PopupHandler.Instance.Display("Token Expired Relog");
        PopupRelog popupRelog = popup.GetComponent<PopupRelog>();
        popupRelog.SetInstructionsText(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_RELOG));
        popupRelog.Init(this);
    }

    protected virtual void AskToShowLoading(bool show)
    {

    }
        
    /// <summary>
    /// Set input array ('0','HELLO',True, etc.)
    /// Interpret them in the child function
    /// </summary>
    /// <param name="input">Input.</param>
    protected virtual void SetRequestFields(string[] input)
    {

    }

    /// <summary>
    /// Called when the server answers Unauthorized (401)
    /// </summary>
    protected virtual void HTTPUnauthorized()
    {
        
    }

    protected virtual void HTTPFound()
    {
        
    }

    protected virtual void HTTPSuccess()
    {
        Debug.Log("VIRTUAL");
    }

    public override string ToString()
    {
        return "Task Type: " + TaskType + "\nURL: " + PageURL;
    }
}
