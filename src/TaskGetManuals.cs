/*
 * Task that posts to the manuals page and, on a 200, refills the caller's manual list from the
 * response. It then saves each manual locally, adding unknown ids and updating known ones, and
 * refreshes the views with all saved manuals. Base Task.Execute sends the request and calls these
 * overrides by status.
 */
using UnityEngine;
using System.Collections.Generic;

public class TaskGetManuals : Task
{
    private const string URL_MANUALS = "pinet-manuals.php";
    private const string TYPE = "TaskGetManuals";

    private List<pi_manual> mManualsList;
    /// <summary>
    /// Gates the relog popup on a 401: it shows only while true, and is then reset so later 401s
    /// from this task stay silent.
    /// </summary>
    private bool mForceAction = false;
    private bool mIsLoggingInProgress;

    public TaskGetManuals(List<pi_manual> manualsList, bool forceAction = false)
    {
        mManualsList = manualsList;
        mForceAction = forceAction;
        Init();
    }

    /// <summary>
    /// Gets url related to the type of webpage
    /// </summary>
    protected override string PageURL
    {
        get { return URL_MANUALS; }
    }

    /// <summary>
    /// Gets the type of the task
    /// </summary>
    public override string TaskType
    {
        get { return TYPE; }
    }

    protected override void HTTPUnauthorized()
    {
        if (mForceAction)
        {
            GameManager.Instance.CallMethod(ShowRelogPopup);
            mForceAction = false;
        }
    }

    protected override void HTTPSuccess()
    {
        if (mManualsList != null)
        {
            // The passed list is cleared and refilled in place, so the caller's reference sees the
            // new manuals; a null list skips both decoding and saving.
            mManualsList.Clear();
            pi_manuals_list.PINetDecodeData(data, dataEncoding, mManualsList);
            CreateManualsLocalSave();
        }
    }

    private void CreateManualsLocalSave()
    {

        foreach (pi_manual man in mManualsList)
        {
            if (SaveManager.Instance.ManualExistsByID(man.Id) == false)
            {
                SaveManager.Instance.SaveNewManual(man);
                Debug.Log("Manual recorded: " + man.Title);
            }
            else
            {
                SaveManager.Instance.UpdateManualValidity(man);
                Debug.Log("Manual record exists for " + man.Title);
            }
        }
        GameManager.Instance.ObjectRefreshSet(SaveManager.Instance.AllManuals);
    }
}
