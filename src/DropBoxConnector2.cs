/*
 * Drives Dropbox access through a BoxitClient: it links the account when needed, then requests
 * metadata for the static CurrentPath and stores the result in CurrentData or in the Files and
 * Folders lists. WaitGetData and WaitDLData turn callback requests into coroutines by polling a
 * flag that the matching success or failure callback clears, handing results back through
 * one-element arrays. BackDropboxPath and ForwardDropboxPath move CurrentPath, and Awake publishes
 * the component as the static instance.
 */
using UnityEngine;
using System.Collections;
using Boxit;
using System.Collections.Generic;

public class DropBoxConnector2 : MonoBehaviour
{
    public BoxitClient BoxitClient;
    public GameObject CurrentScreen;
    public GameObject ImportScreen;
    public GameObject LoadingBox;
    public static DropBoxConnector2 instance;

    [HideInInspector]
    public List<string> Files;

    [HideInInspector]
    public List<string> Folders;

    public static MetaData CurrentData;

    public void Awake()
    {
        // Each Awake overwrites the static, so with several components the last one awoken is the
        // instance.
        instance = this;
    }

    public static string CurrentPath = string.Empty;

    /// <summary>
    /// Count requests answered and requests sent; ConnectToDropBox resets both before sending its
    /// single request.
    /// </summary>
    private int searchDone = 0, searchToDo = 0;

    public void OnImportFileClicked()
    {
        if (BoxitClient.IsLinked)
        {
            ConnectToDropBox();
        }
        else
        {
            // Background running is turned off for the link step and turned back on in both
            // LinkSuccess and LinkFail.
            Application.runInBackground = false;
            BoxitClient.Link(LinkSuccess, LinkFail);
        }
    }

    public void SwitchDB()
    {
        Unconnect();
        OnImportFileClicked();
    }

    private void ConnectToDropBox()
    {
        searchDone = 0;
        searchToDo = 0;
        BoxitClient.GetMetaData(ROOT.AutoDetect, CurrentPath, SearchSuccess, null, 10000, null, true, false, null, null);
        searchToDo++;
    }

    private bool _waitGetData;
    private MetaData _data;
    private string _error;

    /// <summary>
    /// Iterators cannot have out parameters, so callers pass arrays of length at least one and read
    /// data[0] and error[0] after the coroutine ends; error[0] stays empty on success. The flag and
    /// result are single fields, so overlapping calls share them.
    /// </summary>
    public IEnumerator WaitGetData(string DBPath, MetaData[] data, string[] error)
    {
        _waitGetData = true;
        _error = string.Empty;
        _data = null;
        Debug.Log(DBPath);
        BoxitClient.GetMetaData(ROOT.AutoDetect, DBPath, GetMDSuccess, GetMDFailure, 10000, null, true, false, null, null);
        while (_waitGetData)
        {
            yield return null;
        }
        error[0] = _error;
        Debug.Log(_data);
        data[0] = _data;
    }

    private void GetMDSuccess(long requestID, MetaData metaData)
    {
        _data = metaData;
        Debug.Log(metaData);
        _waitGetData = false;
    }

    private void GetMDFailure(long requestID, string error)
    {
        _error = error;
        _waitGetData = false;
        Debug.LogError("Error Get Metadata : " + error);
    }

    private bool _waitDLData;

    private string _errorDL;

    /// <summary>
    /// Works like WaitGetData but with its own flag and error field; only the error is returned
    /// through error[0].
    /// </summary>
    public IEnumerator WaitDLData(string DBPath, string LocalPath, string[] error)
    {
        _waitDLData = true;
        _errorDL = string.Empty;
        _data = null;
        BoxitClient.DownloadFile(ROOT.AutoDetect, DBPath, LocalPath, GetFileSuccess, GetFileFailure, null, null, true, null);
        while (_waitDLData)
        {
            yield return null;
        }
        error[0] = _errorDL;
    }

    private void GetFileSuccess(long requestID, string Result)
    {
        _waitDLData = false;
    }

    private void GetFileFailure(long requestID, string error)
    {
        _errorDL = error;
        _waitDLData = false;
        Debug.LogError("Error Get File : " + error);
    }

    private void LinkSuccess(long requestID, oAuthToken accessToken)
    {
        Debug.Log("Successfully linked to Dropbox!");
        Application.runInBackground = true;
        ConnectToDropBox();
    }

    private void LinkFail(long requestID, string error)
    {
        Debug.LogError("linked to Dropbox Failed!\n" + requestID + " " + error);
        Application.runInBackground = true;
    }

    private void SearchSuccess(long requestID, List<MetaData> metaData)
    {
        if (metaData != null)
        {
            foreach (MetaData info in metaData)
            {
                // Files gets the last path segment and Folders the full path, so "/Docs/a.txt"
                // adds "a.txt" and "/Docs/a.txt"; neither list is cleared in this class, so
                // entries accumulate across searches.
                Files.Add(info.Path.Substring(info.Path.LastIndexOf("/") + 1));
                Folders.Add(info.Path);
            }
        }
        searchDone++;
        if (searchDone == searchToDo) { }
    }

    private void SearchSuccess(long requestID, MetaData metaData)
    {
        // CurrentData is replaced only when the answer has Contents, so an answer without a
        // listing keeps the previous value.
        if (metaData != null && metaData.Contents != null)
        {
            CurrentData = metaData;
        }
        searchDone++;
        if (searchDone == searchToDo) { }
    }

    /// <summary>
    /// Walks the tree depth first, logging Is_Dir only for entries without Contents.
    /// </summary>
    public void PrintMetadata(MetaData data)
    {
        if (data != null)
        {
            if (data.Contents != null)
            {
                foreach (MetaData data2 in data.Contents)
                {
                    PrintMetadata(data2);
                }
            }
            else
            {
                Debug.Log("ICI : " + data.Is_Dir);
            }
        }
        else
        {
            Debug.Log("La : null");
        }
    }

    public void Unconnect()
    {
        BoxitClient.Unlink();
    }

    public void BackDropboxPath()
    {
        // "/Docs/Sub" splits into three parts and loses "Sub" plus its slash, giving "/Docs";
        // "/Docs" gives the empty string, as does any path without a slash.
        string[] split = CurrentPath.Split(new char[] { '/' });
        if (split.Length > 1)
        {
            CurrentPath = CurrentPath.Remove(CurrentPath.Length - split[split.Length - 1].Length - 1);
        }
        else
        {
            CurrentPath = string.Empty;
        }
    }

    /// <summary>
    /// Replaces the path instead of appending, so DirPath must be the full path.
    /// </summary>
    public void ForwardDropboxPath(string DirPath)
    {
        CurrentPath = DirPath;
    }
}
