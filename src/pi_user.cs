using System;
using System.IO;
using System.Text;
using UnityEngine;


// It defines the structure of User

public class pi_user {

    private int _id;
    private string _login = string.Empty;
    private string _lastName = string.Empty;
    private string _firstName = string.Empty;
    private string _token = string.Empty;
    private string _sessID = string.Empty;
    private bool _localPlayer;
    private bool _isAuthenticated;

    private readonly object _syncRoot = new object();

    //Constructor1 with Parameters
    public pi_user( int id, string email, string nom, string  prenom, bool localPlayer){

        _id = id;
        _localPlayer = localPlayer;
        _login = email;
        _lastName = nom;
        _firstName = prenom;
        _token = string.Empty;
        _sessID = string.Empty;

    }

    //Constructor2 without Parameters
    public pi_user()
    {
        
    }

    public string Login
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _login; } }
        set
        {
            string currentLastLogin = null;

            using (TimedLock.Lock(_syncRoot))
            {
                _login = value;
                if (_localPlayer == true)
                {
                    currentLastLogin = _login;
                }

            }
                      
                //enregistrement du dernier UserLogin
            if ((GameManager.Instance != null) && (currentLastLogin != null))
            {
                if (GameManager.Instance.Config.Pref.LastLogin != currentLastLogin)
                {
                    GameManager.Instance.Config.Pref.LastLogin = currentLastLogin;
                    GameManager.Instance.Config.SaveConfig();
                }
            }

        }
    }
    public int Id
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _id; } }
        set { using (TimedLock.Lock(_syncRoot)) { _id = value; } }
    }
    public string LastName
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _lastName; } }
        set { using (TimedLock.Lock(_syncRoot)) { _lastName = value; } }
    }
    public string FirstName
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _firstName; } }
        set { using (TimedLock.Lock(_syncRoot)) { _firstName = value; } }
    }
    public string Token
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _token; } }
        set { using (TimedLock.Lock(_syncRoot)) { _token = value; } }
    }
    public string SessID
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _sessID;} }
        set { using (TimedLock.Lock(_syncRoot)){ _sessID = value;} }
    }

    public string Username
    {
        get
        {
            string username = string.Empty;

            using (TimedLock.Lock(_syncRoot))
            {
                username = _lastName.ToUpper();
                if (_firstName.Length > 0)
                {
                    if (username.Length > 0)
                    {
                        username += " ";
                    }

                    username += _firstName;
                }

                if (username.Length <= 0)
                {
                    username = _login;
                }

            }

            return username;
        }
    }

    public bool IsAuthenticated
    {
        get { using (TimedLock.Lock(_syncRoot))  { return _token.Length > 0;} }
    }

    public void ShowUser()
    {
        string printUser = string.Empty;
        printUser += "Email : " + Login + "\n";

        printUser += "LastName : " + LastName + "\n";

        printUser += "FirstName : " + FirstName + "\n";

        printUser += "Id : " + Id + "\n";

        printUser += "Token : " + (string.IsNullOrEmpty(Token) ? string.Empty : "****") + "\n";

        printUser += "IsAuth : " + IsAuthenticated + "\n";
        Debug.Log(printUser);

    }

    public void Clear()
    {
        using (TimedLock.Lock(_syncRoot))
        {
            _login = string.Empty;
            _lastName = string.Empty;
            _firstName = string.Empty;
            _sessID = string.Empty;
            _token = string.Empty;
        }
    }

    public void PINetDecodeData(System.IO.Stream dataStream, System.Text.Encoding dataEncoding)
    {
        if (dataStream != null)
        {
            try
            {
                StreamReader s = new StreamReader(dataStream, dataEncoding);
                string receive = s.ReadToEnd();
                if (receive.Length > 0)
                {
                    PerfectJSON.DeserializeOverwrite(receive, this, JsonOptions.DEFAULT);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
        }
    }

    public TaskLogin StartAuthentication(string login, string password)
    {
        using (TimedLock.Lock(_syncRoot))
        {
            _login  = login;
        }

        TaskLogin task = new TaskLogin(login, password);

        if (GameManager.Instance != null)
        {
            if (_login.Length > 0)
            {
                Debug.Log("Task Connect " + _login);
                GameManager.Instance.AddNewTask(task);
            }
        }

        return task;
    }

    public void ChangeUser()
    {
        Clear();

    }
}
