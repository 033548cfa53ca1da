/*
 * Runs the exercises section: it builds one button per saved exercise and tracks which buttons the
 * user has ticked. It deletes exercises from disk and from the saved records, and imports new
 * files picked in a native file panel. A plainly picked file is copied into the user folder at
 * once. An archive is extracted on a background thread into the temporary cache, and its allowed
 * contents then go back through the same import path. Deletes look buttons up in the
 * button-to-exercise dictionary, so buttons must be made through CreateExerciseButton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Boxit.Common;
using SFB;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SectionExercises : MonoBehaviour, IRefresher, IDeletable
{
    [Header("GameObject Refs")]
    public GameObject exerciseButtonTemplate;

    public GameObject objectList;
    public GameObject noExerciseText;

    public GameObject deleteButton;
    public ButtonExtension deleteButtonExt;
    public Animator animator;

    [Header("Button Texts")]
    public Text dropboxImport;

    public Text desktopImport;
    public Text deleteText;

    [HideInInspector]
    public ExerciseButton SingleItemToDelete;

    /// <summary>
    /// Maps each created button to its exercise; ExecuteIndividualDelete looks the item up here, so
    /// a button missing from it is neither deleted from disk nor destroyed.
    /// </summary>
    private Dictionary<ExerciseButton, ExerciseItem> buttonDict = new Dictionary<ExerciseButton, ExerciseItem>();
    /// <summary>
    /// Buttons currently ticked by the user; Update watches its count to show or hide the delete
    /// button.
    /// </summary>
    private List<ExerciseButton> selectedItems = new List<ExerciseButton>();
    private List<ExerciseItem> mExercises = new List<ExerciseItem>();

    //Boolean to check if user is trying to import files or not
    private bool isImportingFiles = false;
    // Archives started and not yet imported, nested ones included
    private int unzipsRunning = 0;

    /// <summary>
    /// Remembers which animator trigger was last sent, so Update fires Show or Hide once per change
    /// rather than every frame.
    /// </summary>
    private bool isDeleteVisible = false;

    /// <summary>
    /// Labels are set on every enable, so they are read again from the message table each time the
    /// section is shown.
    /// </summary>
    private void OnEnable()
    {
        noExerciseText.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.SECTION_EXERCISES_EMPTY);
        dropboxImport.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_IMPORT_DROPBOX);
        desktopImport.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_IMPORT_DESKTOP);
    }

    private void Start()
    {
        SetupExercises();
        EmptyTemporaryCache();
    }

    private void Update()
    {
        // Example: ticking a first button raises the count from 0 to 1 and triggers Show;
        // unticking the last one drops it to 0, resets the button colours and triggers Hide.
        if (selectedItems.Count > 0 && !isDeleteVisible)
        {
            animator.SetTrigger("Show");
            isDeleteVisible = true;
        }
        else if (selectedItems.Count == 0 && isDeleteVisible)
        {
            deleteButtonExt.ResetColors();
            animator.SetTrigger("Hide");
            isDeleteVisible = false;
        }
    }

    /// <summary>
    /// Exercises are reloaded from the saved XML and sorted by name before the empty-text check and
    /// button creation, so buttons appear in name order.
    /// </summary>
    private void SetupExercises()
    {
        mExercises = SaveManager.Instance.GetExercisesFromXML();
        mExercises = SaveManager.Instance.GetSortedByName(mExercises);
        ShowSectionEmpty();
        CreateExerciseButtons();
    }

    private void ShowSectionEmpty()
    {
        noExerciseText.SetActive(mExercises.Count == 0);
    }

    private void CreateExerciseButtons()
    {
        if (mExercises.Count > 0)
        {
            for (int i = 0; i < mExercises.Count; i++)
            {
                CreateExerciseButton(mExercises[i]);
            }
        }
    }

    public void CreateExerciseButton(ExerciseItem exerciseItem)
    {
        // Items whose path fails the allowed-file check get no button and no dictionary entry.
        if (exerciseItem.Filepath.IsAllowedFile()) {
            var instantiation = Instantiate(exerciseButtonTemplate);
            instantiation.transform.SetParent(objectList.transform, false);
            ExerciseButton exerciseButton = instantiation.GetComponent<ExerciseButton>();
            exerciseButton.Initialize(exerciseItem, Section.CurrentSection, null);
            buttonDict.Add(instantiation.GetComponent<ExerciseButton>(), exerciseItem);
        }
    }

    /// <summary>
    /// Every listed button is destroyed and the selection forgotten before rebuilding from saved
    /// data, so ticks do not survive a refresh.
    /// </summary>
    public void RefreshExerciseButtons()
    {
        CleanList();
        selectedItems.Clear();
        SetupExercises();
    }

    public void AddSelectedItem(ExerciseButton button, bool isSelected)
    {
        if (isSelected) {
            selectedItems.Add(button);
        } else if(selectedItems.Exists(b => b.button)){
            selectedItems.Remove(button);
        }
    }

    public void CancelDelete()
    {
        SingleItemToDelete = null;
    }

    /// <summary>
    /// The plural message is used only for a mass delete of two or more items; a single-item
    /// delete, or a selection of one, gets the singular message.
    /// </summary>
    public string GetDeleteMessage()
    {
        if (SingleItemToDelete == null && selectedItems.Count > 1)
        {
            return CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISES_MULTIPLE);
        }
        return CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISE);
    }

    /// <summary>
    /// A button set in SingleItemToDelete takes priority over the selection; it is also taken out
    /// of the selection so the delete button hides when it was the only ticked item.
    /// </summary>
    public void ExecuteDelete()
    {
        if (SingleItemToDelete != null)
        {
            ExecuteIndividualDelete(SingleItemToDelete);
            selectedItems.Remove(SingleItemToDelete);
            SingleItemToDelete = null;
        }
        else {
            ExecuteMassDelete();
        }
        // The empty text follows the saved records, not the remaining buttons: it shows when no
        // stored exercise is still flagged as in the exercises section.
        noExerciseText.SetActive(SaveManager.Instance.AllExercises.Find(x => x.IsInExercises) == null);
    }

    public void ShowDeletePopup()
    {
        PopupHandler.Instance.Display("Confirm Delete");
    }

    private void ExecuteMassDelete()
    {
        foreach (var button in selectedItems)
        {
            ExecuteIndividualDelete(button);
        }
        // The list is cleared only after the loop, since removing entries while enumerating it
        // would throw.
        selectedItems.Clear();
    }

    private void ExecuteIndividualDelete(ExerciseButton exerciseButton)
    {
        ExerciseItem mExercise;
        buttonDict.TryGetValue(exerciseButton, out mExercise);
        // A button not found in the dictionary leaves mExercise null and is skipped.
        if (mExercise != null)
        {
            DeleteFromDisk(mExercise.Filepath);
            buttonDict.Remove(exerciseButton);
            Destroy(exerciseButton.gameObject);
        }
    }

    private void DeleteFromDisk(string filepath)
    {
        try
        {
            // The file is deleted before the saved record is removed; if the file delete throws,
            // the record stays and the error is only logged.
            IOOperations.DeleteFileOrFolder(filepath);
            SaveManager.Instance.RemoveExercise(filepath);
        }
        catch (Exception e)
        {
            Debug.Log("Couldn't delete - " + e);
        }
    }

    private void CleanList()
    {
        // Walks the children from last to first so each index still points at an existing child as
        // they are destroyed.
        for (int i = objectList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject.Destroy(objectList.transform.GetChild(i).gameObject);
        }
    }

    public void OnImportFromUSBClicked()
    {
        // An empty start path lets the file panel open at its default location.
        string path = string.Empty;
        LaunchFileSelection(path);
    }

    public void OnImportFromDropBoxClicked()
    {
        string dropboxPath = LocateDropbox();
        LaunchFileSelection(dropboxPath);
    }

    public void LaunchFileSelection(string path)
    {
        var extensions = new[] {
            new ExtensionFilter("exercise filter", "zip", "ggb", "ggt", "doc", "docx", "docm", "html", "odt", "ods", "odp", "odg", "odf", "pdf"),
        };
        try
        {
            // Multiple selection is allowed; a cancelled panel returns no paths and nothing is
            // imported, and any exception from the panel or the imports is only logged.
            string[] paths = StandaloneFileBrowser.OpenFilePanel("Sélectionner l'exercice à importer", path, extensions, true);
            if (paths.Length > 0)
            {
                isImportingFiles = true;
                ImportAllSelectedPaths(paths);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Checks for the Dropbox info.json under local application data first, then under roaming
    /// application data, and reads the folder path from the first one found; with neither present
    /// the empty string makes the panel open at its default location.
    /// </summary>
    public static string LocateDropbox()
    {
        string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string defaultAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        string jsonLocation1 = localAppDataPath + @"/Dropbox/info.json";
        string jsonLocation2 = defaultAppDataPath + @"/Dropbox/info.json";

        bool localAppDataDropboxInstalled = File.Exists(jsonLocation1);
        bool defaultAppDataDropboxInstalled = File.Exists(jsonLocation2);
        if (localAppDataDropboxInstalled)
        {
            return ExtractDropboxPath(jsonLocation1);
        }
        else if (defaultAppDataDropboxInstalled)
        {
            return ExtractDropboxPath(jsonLocation2);
        }
        //If Dropbox does not exist on this computer, just display File explorer
        Debug.Log("Dropbox Desktop application is not installed on this computer");
        return string.Empty;
    }

    public static string ExtractDropboxPath(string jsonLocation)
    {
        //For Windows locate dropbox path in the appropriate json file
        string jsonText = File.ReadAllText(jsonLocation);
        // The group captures the text after "path": " up to a quote followed by a comma; the dot
        // does not match newlines, so the capture stays on one line.
        string regexExpression = "\"path\": \"(.+)\",";

        Regex regex = new Regex(regexExpression);
        MatchCollection mc = regex.Matches(jsonText);
        // The first match's captured group is returned; when the file has no match the literal
        // string "No matches" is returned instead.
        foreach (Match m in mc)
        {
            if (m.Success)
            {
                return m.Groups[1].ToString();
            }
            else
            {
                return "No matches";
            }
        }
        return "No matches";
    }

    private void ImportAllSelectedPaths(string[] paths)
    {
        isImportingFiles = true;
        // Paths failing the allowed-file check are skipped. Each plain file is imported and the
        // list rebuilt at once, so picking three files rebuilds it three times.
        for (int i = 0; i < paths.Length; i++)
        {
            if (paths[i].IsAllowedFile())
            {
                if (paths[i].IsArchivePath())
                {
                    // Every archive is extracted into its own folder in the temporary cache, each in
                    // its own coroutine.
                    unzipsRunning++;
                    // A fresh GUID folder name keeps two archives with the same file name from
                    // extracting into the same place.
                    StartCoroutine(UnzipExercises(paths[i], Path.Combine(Application.temporaryCachePath, Guid.NewGuid().ToString("N"))));
                }
                else
                {
                    ImportFile(paths[i]);
                    RefreshExerciseButtons();
                }
            }
        }
    }

    /// <summary>
    /// Shows the loading popup, runs the extraction on a lowest-priority thread and yields once per
    /// frame until that thread ends, so the UI keeps running; the import of the extracted files
    /// then runs on the main thread.
    /// </summary>
    IEnumerator UnzipExercises(string zipPath, string location)
    {
        LoadingPopup.Instance.Show();

        Thread t = new Thread(() => ZipUtil.Unzip(zipPath, location, null));
        t.Priority = System.Threading.ThreadPriority.Lowest;
        t.Start();
        while (t.IsAlive || t.ThreadState == System.Threading.ThreadState.Running)
        {
            yield return null;
        }
        Debug.Log("Thread died");
        ImportUnzippedFiles(location);
    }

    private void ImportUnzippedFiles(string location)
    {
        // When isImportingFiles is already false the extracted files are skipped, but the counter
        // below is still decremented.
        if (isImportingFiles)
        {
            // Collects every allowed file under the archive's folder, including subfolders, and
            // imports it as if picked by hand; a nested archive starts another unzip.
            string[] files = GetFilesRecursively(location);
            // Nested archives found here raise unzipsRunning before the decrement below. Example:
            // one archive holding another sets the counter to 1, the outer import raises it to 2,
            // the decrement brings it to 1, so the popup stays up until the nested import brings
            // it to 0.
            ImportAllSelectedPaths(files);
        }
        // The flag is cleared and the cache emptied once the last archive started, nested ones
        // included, is imported.
        if (--unzipsRunning == 0)
        {
            isImportingFiles = false;
            LoadingPopup.Instance.Hide();
            EmptyTemporaryCache();
        }
        // The list is rebuilt after every archive, not only after the last one.
        RefreshExerciseButtons();
    }

    /// <summary>
    /// Copies one file into the user folder and, when the copy reports success, records it by file
    /// name. Web files go into a subfolder named after the file, e.g. lesson.html goes under
    /// LocalUserPath + "lesson/"; other files go straight into LocalUserPath.
    /// </summary>
    public void ImportFile(string fromFilePath)
    {
        bool HasImported = false;

        string toFolderPath = SaveManager.Instance.LocalUserPath;
        if (!Directory.Exists(toFolderPath))
        {
            Directory.CreateDirectory(toFolderPath);
        }
        string folderName = Path.GetFileNameWithoutExtension(fromFilePath);
        if (fromFilePath.IsWebPath())
        {
            toFolderPath += folderName + "/";
            HasImported = TryImporting(fromFilePath, toFolderPath, IOOperations.CopyHTMLInto);
        }
        else
        {
            HasImported = TryImporting(fromFilePath, toFolderPath, IOOperations.CopyFileInto);
        }
        if (HasImported)
        {
            SaveManager.Instance.SaveNewImportedExercise(Path.GetFileName(fromFilePath));
        }
    }

    /// <summary>
    /// The target is built by plain string concatenation, so targetFolder is expected to end with a
    /// separator, as the web branch does by appending a slash. If the target already exists nothing
    /// is copied: the stored exercise picks which popup explains the clash, and false keeps
    /// ImportFile from saving a new record.
    /// </summary>
    private bool TryImporting(string fromFilePath, string targetFolder, Func<string, string, bool> Callback)
    {
        string importTarget = targetFolder + Path.GetFileName(fromFilePath);
        if (!File.Exists(importTarget))
        {
            return Callback(fromFilePath, targetFolder);
        }
        else
        {
            ExerciseItem exercise = SaveManager.Instance.FindExercise(importTarget);
            if (exercise.IsInExercises)
            {
                ShowNotificationExistsInExercises(exercise);
            }
            else
            {
                ShowNotificationExistsInWorkbook(exercise);
            }
            return false;
        }
    }

    public void ShowNotificationExistsInExercises(ExerciseItem exercise)
    {
        string sNotification = string.Empty;
        try
        {
            // Errors while building or showing the popup are logged, and the message is still
            // written to the log afterwards.
            sNotification = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_EXISTS_IN_EXERCISES) + "\n<b>\"" + exercise.FullTitle + "\"</b>";
            PopupHandler.Instance.Display("Exercise Exists");
            // The text goes into the first Text found under the popup that Display just opened.
            PopupHandler.Instance.GetCurrent().GetComponentInChildren<Text>().text = sNotification;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        Debug.Log(sNotification);
    }

    public void ShowNotificationExistsInWorkbook(ExerciseItem exercise)
    {
        string sNotification = string.Empty;
        try
        {
            sNotification = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_EXISTS_IN_WORKBOOK) + " " + DateFrench.ConvertDateToString(exercise.DateTimeCompleted) + ". " + CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_SUGGEST_EXERCISE_RESET);
            GameObject popup = PopupHandler.Instance.Display("Exercise Exists In Workbook");
            PopupExerciseReimport popupReimport = popup.GetComponent<PopupExerciseReimport>();
            popupReimport.DisplayText.text = sNotification;
            // The popup keeps the existing exercise so its own controls can act on it.
            popupReimport.ExistingExercise = exercise;
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        Debug.Log(sNotification);
    }

    /// <summary>
    /// Depth-first: a folder's own allowed files come before those of its subfolders, and files
    /// failing the extension check are left out.
    /// </summary>
    public string[] GetFilesRecursively(string folder)
    {
        List<string> files = new List<string>();

        string[] directFiles = Directory.GetFiles(folder);
        for (int i = 0; i < directFiles.Length; i++)
        {
            if (directFiles[i].IsAllowedExtension()) {
                files.Add(directFiles[i]);
            }
        }

        string[] folders = Directory.GetDirectories(folder);
        for (int i = 0; i < folders.Length; i++)
        {
            files.AddRange(GetFilesRecursively(folders[i]));
        }

        return files.ToArray();
    }

    /// <summary>
    /// Deletes every folder, with its contents, then every file directly under the temporary cache
    /// path; exceptions are not caught here.
    /// </summary>
    private void EmptyTemporaryCache()
    {
        string cachePath = Application.temporaryCachePath;
        string[] directFolders = Directory.GetDirectories(cachePath);
        for (int i = 0; i < directFolders.Length; i++)
        {
            Directory.Delete(directFolders[i], true);
        }
        string[] directFiles = Directory.GetFiles(cachePath);
        for (int i = 0; i < directFiles.Length; i++)
        {
            File.Delete(directFiles[i]);
        }
    }

    #region IRefresher implementation

    /// <summary>
    /// Only RefreshAll does work; the other two IRefresher members are empty.
    /// </summary>
    public void RefreshAll()
    {
        RefreshExerciseButtons();
    }

    public void RefreshObject(object obj)
    {
    }

    public void GetServerResponse(ServerResponse Message)
    {
    }

    #endregion IRefresher implementation
}
