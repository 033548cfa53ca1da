using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A manual's button in the Manuals section: downloads the manual, or opens it once downloaded,
/// and deletes the downloaded copy.
/// </summary>
public class ManualButton : MonoBehaviour
{
    public Button button;
    public Button deleteButton;

    private int manualId = -1;

    private ManualItem Manual { get { return SaveManager.Instance.FindManualByID(manualId); } }

    /// <summary>The folder the manual is unzipped into.</summary>
    public string ManualFolderPath { get { return Manual.PathToFolder; } }

    /// <summary>Shows whether the manual is downloaded, and binds the buttons.</summary>
    public void Setup(int id)
    {
        manualId = id;
        ManualItem manual = Manual;
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(OnClick);
        deleteButton.onClick.RemoveAllListeners();
        deleteButton.onClick.AddListener(OnDeleteClicked);
        deleteButton.gameObject.SetActive(manual.IsDownloaded);
    }

    /// <summary>Opens the downloaded manual's index, else asks for its download.</summary>
    public void OnClick()
    {
        ManualItem manual = Manual;
        if (manual.IsDownloaded)
        {
            ContentHandler.Instance.LoadContent(ContentHandler.MANUAL_WEBVIEW, manual.IndexPagePath);
            // Only taken once the manual webview is the current screen.
            ContentHandler.Instance.CurrentManualID = manualId;
        }
        else
        {
            ContentHandler.Instance.CurrentScreen.GetComponent<SectionManuals>().OnDownloadManualClick(manualId);
        }
    }

    public void OnDeleteClicked()
    {
        SectionManuals section = ContentHandler.Instance.CurrentScreen.GetComponent<SectionManuals>();
        section.ItemToDelete = this;
        section.ShowDeletePopup();
    }
}
