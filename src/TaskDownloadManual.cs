using UnityEngine;

public class TaskDownloadManual : Task
{
    private const string URL_MANUAL = "pinet-manual.php";
    private const string TYPE = "TaskDownloadManual";

    /// <summary>
    /// Stays -1 until the constructor sets it. The same id is sent as "no_manu" and used to refresh
    /// after download.
    /// </summary>
    private int _manualIdToDownload = -1;

    public TaskDownloadManual(int manualId)
    {
        _manualIdToDownload = manualId;
        // Init must run before SetRequestFields because it creates the fields dictionary.
        Init();
        SetRequestFields(new string[] { manualId.ToString() });
    }

    /// <summary>
    /// Gets url related to the type of webpage
    /// </summary>
    protected override string PageURL
    {
        get { return URL_MANUAL; }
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
        fields.Add("no_manu", input[0]);
    }

    protected override void HTTPUnauthorized()
    {
        GameManager.Instance.CallMethod(ShowRelogPopup);
    }

    protected override void HTTPSuccess()
    {
        Debug.Log("Request success");
        // The zipped response is decoded for this manual id, then only that id is refreshed.
        pi_manual.PINetDecodeDataZip(data, dataEncoding, _manualIdToDownload);
        GameManager.Instance.ObjectRefreshSet(_manualIdToDownload);
    }

    protected override void AskToShowLoading(bool show = true)
    {
    }
}
