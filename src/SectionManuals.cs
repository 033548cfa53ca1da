/*
 * Shows the manuals section: it queues a server request for the manual list, then builds buttons
 * from the manuals SaveManager already holds, ordered downloaded first, then by school year, then
 * by title. Only downloadable manuals get a button. Deleting removes a manual's folder and resets
 * its saved record, and downloads are queued as tasks on the GameManager. RefreshState rebuilds
 * all buttons from scratch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Boxit.Common;
using System.Linq;

public class SectionManuals : MonoBehaviour, IRefresher, IDeletable
{
    public GameObject content;
    public GameObject manualButtonTemplate;
    public GameObject noManual;
    public Text noManualMainText;
    public Text noManualEmail;
    /// <summary>
    /// Set by OnDownloadManualClick just before TryDownload reads it.
    /// </summary>
    private int manualIdToDownload;

    [HideInInspector]
    public ManualButton ItemToDelete;
    private List<ManualItem> allManualsOrdered;
    /// <summary>
    /// Passed to every TaskGetManuals, which receives this same list instance.
    /// </summary>
    public List<pi_manual> manualsDBList = new List<pi_manual>();
    private List<ManualButton> manualButtonScripts = new List<ManualButton>();

    private void Start()
    {
        // The request is only queued; the buttons below come from data already saved, so they may
        // not yet reflect the server's answer.
        RequestManuals();
        allManualsOrdered = OrderManualsList(SaveManager.Instance.AllManuals);
        InitManualsOnScreen();
    }

    private List<ManualItem> OrderManualsList(List<ManualItem> manualsList)
    {
        // Example: a downloaded manual sorts ahead of every manual not downloaded, whatever its
        // year; among equals, school year and then title decide.
        return manualsList.OrderByDescending(d => d.IsDownloaded)
            .ThenBy(g => g.SchoolYear)
            .ThenBy(n => n.Title).ToList();
    }

    private void InitManualsOnScreen()
    {
        if (allManualsOrdered.Count > 0)
        {
            ShowManualsList();
        }
        else
        {
            ShowNoManualsText();
            // With nothing saved, a second request is queued with requestedByUser set to true.
            ForceRefreshManualsFromDB();
        }
    }

    private void ShowManualsList()
    {
        noManual.SetActive(false);
        foreach (ManualItem manual in allManualsOrdered)
        {
            if (manual.IsDownloadable)
            {
                GameObject template = InstatiateManualButton(manual.ID);

                ManualButton manualScript = template.GetComponent<ManualButton>();
                manualScript.Setup(manual.ID);
                manualButtonScripts.Add(manualScript);
            }
        }
    }

    private void ShowNoManualsText()
    {
        noManual.SetActive(true);
        noManualMainText.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.SECTION_MANUALS_EMPTY);
        noManualEmail.text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.CONTACT_2);
    }
   

    private GameObject InstatiateManualButton(int manualID)
    {
        GameObject template = Instantiate(manualButtonTemplate);
        template.transform.SetParent(content.transform, false);
        SetManualTitleText(template, manualID);
        return template;
    }

    public void ForceRefreshManualsFromDB()
    {
        RequestManuals(true);
    }

    public void RequestManuals(bool requestedByUser = false)
    {
        TaskGetManuals newTask = new TaskGetManuals(manualsDBList, requestedByUser);
        GameManager.Instance.AddNewTask(newTask, true);
    }
    //---------------------
    // DELETE MANUAL
    //---------------------

    public void ExecuteDelete()
    {
        // ItemToDelete must be set before this runs; it is cleared afterwards.
        DeleteFromDisk(ItemToDelete.ManualFolderPath);
        ItemToDelete = null;
    }

    public void CancelDelete()
    {
        ItemToDelete = null;
    }

    public string GetDeleteMessage()
    {
        return CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_DELETE_MANUAL);
    }

    private void DeleteFromDisk(string filepath)
    {
        try
        {
            // The saved record is reset only when the folder delete does not throw; failures are
            // only logged.
            IOOperations.DeleteFileOrFolder(filepath);
            SaveManager.Instance.ResetManual(filepath);
        }
        catch (Exception e)
        {
            Debug.Log("Couldn't delete - " + e);
        }
    }

    public void ShowDeletePopup()
    {
        PopupHandler.Instance.Display("Confirm Delete");
    }

    /// <summary>
    /// Clears existing buttons, re-sorts the saved manuals and shows either the list or the empty
    /// message.
    /// </summary>
    public void RefreshState(int manualId = -1)
    {
        if (manualButtonScripts.Count > 0)
        {
            DestroyManuals();
        }
        allManualsOrdered = OrderManualsList(SaveManager.Instance.AllManuals);
        if(allManualsOrdered.Count > 0)
        {
            ShowManualsList();
        }
        else
        {
            ShowNoManualsText();
        }
    }

    private void DestroyManuals()
    {
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // forward loop.
        for (int i = 0; i < content.transform.childCount; i++)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }
        manualButtonScripts.Clear();
    }
    private void SetManualTitleText(GameObject manual, int manualID)
    {
        string manualTitle = SaveManager.Instance.FindManualByID(manualID).Title;
        manual.GetComponentInChildren<Text>().text = manualTitle;
    }

    #region IRefresher implementation

    public void RefreshAll()
    {
        RefreshState();
    }

    public void RefreshObject(object obj)
    {
        return;
    }

    public void GetServerResponse(ServerResponse msg)
    {
        return;
    }

    #endregion IRefresher implementation

    public void OnDownloadManualClick(int manualId)
    {
        manualIdToDownload = manualId;
        TryDownload();
    }

    public void TryGetManualsList()
    {
    }

    public void TryDownload()
    {
        TaskDownloadManual task = new TaskDownloadManual( manualIdToDownload );
        GameManager.Instance.AddNewTask(task, false);
        Debug.Log("Added new task - Download manual " + manualIdToDownload);
    }
}
