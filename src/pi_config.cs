using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;


[Serializable]
public class pi_prefuser
{
    public bool Mute = false;
    public string Lang = string.Empty;
    public string LastLogin = string.Empty;
    public bool VirtualKeyboard = true;
}

[Serializable]
public class pi_web
{
    private const string SERVER_PREPROD = "https://preprod.example/app/";
    private const string SERVER_PROD = "https://boapp.example/";

    public string MainUrl = pi_web.SERVER_PROD;
    public string ProxyUrl = string.Empty;

}

public class pi_config 
{
    private string _persistenteDataPath = string.Empty;
    private string _streamingAssetsPath = string.Empty;
    private string _goName = string.Empty;
    private string _configPath = string.Empty;

    public pi_web Web = new pi_web();
    public pi_prefuser Pref = new pi_prefuser();
    

    public pi_config(string goName)
    {
        _persistenteDataPath = Application.persistentDataPath + "/appdata/";
        _streamingAssetsPath = Application.streamingAssetsPath + "/appdata/";
        _goName = goName;
        _configPath = _persistenteDataPath + _goName + ".json";
        // default
        Pref.Lang = "FR";
    }



    public bool LoadConfig()
    {
        bool hasFileToLoad = false;
        try
        {

            if (File.Exists(_configPath))
            {
                string savedata = null;
                savedata = File.ReadAllText(_configPath);
                JsonUtility.FromJsonOverwrite(savedata, this);
                hasFileToLoad = true;
            }


        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        finally
        {
            try
            {
                SaveConfig();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        return hasFileToLoad;
    }

    public void SaveConfig(Vector3 camPos, Vector3 camRota)
    {
        if ((_goName != null) && (_goName.Length > 0))
        {
            try
            {

                Directory.CreateDirectory(_persistenteDataPath);
                string savedata = null;
                savedata = JsonUtility.ToJson(this, true);
                File.WriteAllText(_configPath, savedata);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public void SaveConfig()
    {
        SaveConfig(new Vector3(0, 0, 0), new Vector3(0, 0, 0));
    }
}
