using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Linq; // for sorting list
using System.Xml.Serialization;
using System.Linq.Expressions;
using UnityEngine.Events;
using Raltevo.Extensions;

/// The Save manager manages everything related to exercises, books, downloads, updates.
public class SaveManager : MonoBehaviour, IRefresher {

    public const string LOCAL_DB = "/Local Database/";
    public const string DEFAULT_COMMENT_TEXT = "Observations: ";
    public const int MAX_USERS_SAVED = 12;

    public GameObject WebviewSaveLoaderPrefab;

    private GameManager _gm;
    private GameObject webSaveInstance;
    /// <summary>
    /// Capacity is only a starting size; SaveNewUser keeps the count at MAX_USERS_SAVED by dropping
    /// the oldest entry.
    /// </summary>
    private List<pi_user> recentUsers = new List<pi_user>(MAX_USERS_SAVED);
    private SaveContents save = new SaveContents();

    static string xmlSavePath;
    static pi_user currentUser;


    #region singleton
    private static SaveManager instance = null;
    public static SaveManager Instance {
        get { return instance; }
    }
    #endregion

    #region Save Properties
    /// the Path to the save xml for users
    public string XmlUsers {
        get {
            return LocalUniversalPath + "users.xml";
        }
    }

    /// the Path to the save xml for local user exercises and manuals
    public string XMLExercises {
        get {
            return LocalUserPath + "local_save.xml";
        }
    }

    public List<ManualItem> AllManuals {
        get { return save.manuals; }
    }

    public List<ExerciseItem> AllExercises {
        get { return save.exercises; }
    }

    public static pi_user CurrentUser {
        get { return currentUser; }
        set { currentUser = value; }
    }

    /// the Path to the local user directory.
    public string LocalUserPath {
        // Creates the per-user folder on first access as a side effect; with no user set it falls
        // back to the device folder itself.
        get {
            string dir = GameManager.Instance.PersistenteDataPath;
            if (GameManager.Instance.User != null) {
                dir += GameManager.Instance.User.Id;
                if (!Directory.Exists(dir)) {
                    Directory.CreateDirectory(dir);
                }
            }
            return dir + "/";
        }
    }

    /// the Path to local device directory.
    public string LocalUniversalPath {
        get {
            string dir = GameManager.Instance.PersistenteDataPath;
            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }
            return dir;
        }
    }
    #endregion

    /// <summary>
    /// A second SaveManager destroys its own GameObject, but _gm is still assigned before it goes.
    /// </summary>
    void Awake() {
        Screen.fullScreen = false;
        if (instance == null) {
            instance = this;
        } else if (instance != this) {
            Destroy(this.gameObject);
        }
        _gm = GameManager.Instance;
    }

    /// <summary>
    /// Users already listed, matched by Id, are left in place and nothing is written. With 12
    /// saved, the 13th new user evicts index 0, the earliest added, so the list works first-in
    /// first-out.
    /// </summary>
    public void SaveNewUser(pi_user newUser) {
        if (recentUsers.Exists(u => u.Id == newUser.Id)) {
            return;
        } else if (recentUsers.Count < MAX_USERS_SAVED) {
            recentUsers.Add(newUser);
        } else {
            recentUsers.RemoveAt(0);
            recentUsers.Add(newUser);
        }

        Saver.SaveToDisk<List<pi_user>>(XmlUsers, recentUsers);
    }

    /// Get the recently authenticated users from the xml file.
    public List<pi_user> GetRecentUsers() {
        if (File.Exists(XmlUsers)) {
            recentUsers = Saver.LoadFromDisk<List<pi_user>>(XmlUsers);
        } else {
            recentUsers = new List<pi_user>();
        }
        return recentUsers;
    }

    /// <summary>
    /// Adds without checking for an existing ID, so saving the same manual twice leaves duplicates
    /// that FindManualByID resolves to the first match.
    /// </summary>
    public void SaveNewManual(pi_manual pi_manualObj) {
        ManualItem manual = new ManualItem();
        manual.ID = pi_manualObj.Id;
        manual.SchoolYear = SchoolGrades.GetGradeToInt(pi_manualObj.SchoolYear);
        manual.Title = pi_manualObj.Title;
        manual.IsDownloadable = pi_manualObj.Downloadable;
        manual.IsDownloaded = false;

        save.manuals.Add(manual);
        SaveExercisesXML();
    }

    /// <summary>
    /// Throws NullReferenceException when no manual has this ID.
    /// </summary>
    public void UpdateDownloadedManual(int manualId) {
        ManualItem manual = FindManualByID(manualId);
        manual.IsDownloaded = true;
        SaveExercisesXML();
    }

    public void UpdateManualValidity(pi_manual pi_manualObj) {
        if (ManualExistsByID(pi_manualObj.Id)) {
            ManualItem manual = FindManualByID(pi_manualObj.Id);
            manual.Title = pi_manualObj.Title;
            manual.IsDownloadable = pi_manualObj.Downloadable;
            SaveExercisesXML();
        }
    }

    /// <summary>
    /// Matches on PathToFolder; an unknown path throws NullReferenceException when the flag is set.
    /// </summary>
    public void ResetManual(string pathToReset) {
        Debug.Log("pathToReset: " + pathToReset);
        ManualItem manual = FindManualByPath(pathToReset);
        manual.IsDownloaded = false;
        SaveExercisesXML();
    }

    public void SaveNewImportedExercise(string exerciseFileName) {
        ExerciseItem exercise = new ExerciseItem();
        exercise.ExerciseFileName = exerciseFileName;
        exercise.IsInExercises = true;

        save.exercises.Add(exercise);
        SaveExercisesXML();
    }


    /// Moves exercise to cahier and if a bookID is filled in it also copies the exercise.
    /// This is used for exercises or reorganize the doPath when moving an exercise from exercise folder to workbook
    /// or moving an exercise from manual folder to workbook.
    public void MoveToCahier(string exerciseFileName, int bookID = -1) {
        ExerciseItem exercise = new ExerciseItem();
        exercise.ExerciseFileName = exerciseFileName;
        exercise.IsInWorkbook = true;
        exercise.DateTimeCompleted = System.DateTime.Now;

        // Copying runs before the lookup, because it sets the book fields Filepath may depend on.
        if (bookID != -1) {
            CopyExerciseFromManual(exercise, bookID);
        }

        // An existing entry is updated in place rather than added again, keeping one item per
        // Filepath.
        if (ExerciseExists(exercise.Filepath)) {
            ExerciseItem ex = FindExercise(exercise.Filepath);
            ex.ExerciseFileName = exercise.ExerciseFileName;
            ex.IsInWorkbook = exercise.IsInWorkbook;
            ex.DateTimeCompleted = exercise.DateTimeCompleted;
            PopupHandler.Instance.Display("Exercise Moved");
        } else {
            save.exercises.Add(exercise);
        }
        SaveExercisesXML();
    }

    /// Copy an exercise and save it to the workbook based on the manual ID
    private void CopyExerciseFromManual(ExerciseItem exercise, int bookID) {
        ManualItem man = FindManualByID(bookID);

        exercise.IsInManuals = true;
        exercise.BookID = bookID;
        exercise.BookName = man.Title;

        string manualPath = man.PathToFolder;
        string exercisePath = LocalUserPath + bookID + "_" + Path.GetFileNameWithoutExtension(exercise.ExerciseFileName);

        // An existing target folder is left untouched, so a repeat move copies nothing and shows
        // no popup.
        if (!Directory.Exists(exercisePath)) {
            Directory.CreateDirectory(exercisePath);
            if (exercise.ExerciseFileName.IsWebPath()) {
                IOOperations.CopyFileInto(man.PathToFolder + "/" + exercise.ExerciseFileName, exercisePath);
                IOOperations.CopyFolderInto(man.PathToFolder + "/communs/", exercisePath);
                IOOperations.CopyFolderInto(man.PathToFolder + "/medias/", exercisePath);
            } else {
                IOOperations.CopyFileInto(man.PathToFolder + "/" + exercise.ExerciseFileName, exercisePath);
            }
            PopupHandler.Instance.Display("Exercise Moved");
        }

        SaveExercisesXML();
    }


    /// <summary>
    /// Only acts while the Exercises section is open; elsewhere the call is ignored. Only
    /// ArgumentNullException is caught; other exceptions propagate.
    /// </summary>
    public void RemoveExercise(string pathToRemove) {
        try {
            if (Section.CurrentSection == Section.EXERCISES) {
                ExerciseItem exercise = FindExercise(pathToRemove);
                DeleteExerciseSave(exercise);
                save.exercises.Remove(exercise);
                SaveExercisesXML();
            }
        } catch (System.ArgumentNullException any) {
            Debug.Log(any);
        }
    }

    /// <summary>
    /// Flags are reset and saved to XML before the web view's stored state for the exercise is
    /// removed.
    /// </summary>
    public void ReimportWorkbookExercise(ExerciseItem exercise) {
        ResetWorkbookExercise(exercise);
        DeleteExerciseSave(exercise);
    }

    public void ResetWorkbookExercise(ExerciseItem exercise) {
        Debug.Log("start reset exercise");
        exercise.IsInWorkbook = false;
        exercise.IsInExercises = true; //we need to set this to true to avoid exercise not restored in the exercise section
        exercise.DateTimeCompleted = System.DateTime.MinValue;
        exercise.IsCorrected = false;
        exercise.TeachersComments.Clear();
        SaveExercisesXML();
        Debug.Log("reset exercise");
    }

    /// <summary>
    /// Each call creates a new loader instance from the prefab.
    /// </summary>
    public void DeleteExerciseSave(ExerciseItem exercise) {
        GameObject webInitObject = Instantiate(WebviewSaveLoaderPrefab);
        WebviewLocalStorageInit webInit = webInitObject.GetComponent<WebviewLocalStorageInit>();
        webInit.InitStorage();
        webInit.RemoveItemFromLocalSave(exercise.Key);
    }

    public void RefreshLocalStorage() {
        GameObject webInitObject = Instantiate(WebviewSaveLoaderPrefab);
        WebviewLocalStorageInit webInit = webInitObject.GetComponent<WebviewLocalStorageInit>();
        webInit.InitAndDestroy();
    }


    #region Exercises Save Methods
    /// Load the user's saved exercises and manuals from the xml file
    public void Login(pi_user user) {
        if (File.Exists(XMLExercises)) {
            save = Saver.LoadFromDisk<SaveContents>(XMLExercises);
            VerifyFiles();
        }
    }

    /// Clear all the values in the xml save memory
    public void Logout() {
        SaveExercisesXML();
        GameManager.Instance.User.ChangeUser();
        save = new SaveContents();
    }

    /// Save the current list of exercises. This should be called every time the 
    /// list of exercises is changed
    public void SaveExercisesXML() {
        Saver.SaveToDisk<SaveContents>(XMLExercises, save);
    }

    /// <summary>
    /// Runs straight after loading: downloaded manuals whose folder is gone are marked not
    /// downloaded, and exercises whose file is gone are dropped.
    /// </summary>
    private void VerifyFiles() {
        for (int i = 0; i < save.manuals.Count; i++) {
            if (save.manuals[i].IsDownloaded && !Directory.Exists(save.manuals[i].PathToFolder)) {
                // Reset manuals that we cannot find
                ResetManual(save.manuals[i].PathToFolder);
            }
        }

        for (int i = 0; i < save.exercises.Count; i++) {
            if (!File.Exists(save.exercises[i].Filepath)) {
                // Remove Exercises that we cannot find
                save.exercises.RemoveAt(i);
                // Stepping back after RemoveAt keeps the next item, now shifted to index i, from
                // being skipped.
                i--;
            }
        }
    }

    public void RefreshAll() {
        // do nothing
    }

    /// <summary>
    /// A pi_user argument means a login and is loaded only if authenticated; an int argument is the
    /// ID of a manual that has just been downloaded.
    /// </summary>
    public void RefreshObject(object obj) {
        // if User has logged in
        if (obj is pi_user) {
            currentUser = (pi_user)obj;
            if (currentUser.IsAuthenticated) {
                Login(currentUser);
            }
        }
        // if User has downloaded manual
        if (obj is int) {
            int manualid = (int)obj;
            UpdateDownloadedManual(manualid);
        }
    }

    public void GetServerResponse(ServerResponse msg) {
        // do nothing
    }
    #endregion
    #region List Methods
    ///Find a manual in the list with the ID
    public ManualItem FindManualByID(int manualID) {
        return save.manuals.Find(x => x.ID == manualID);
    }

    ///Find a manual in the list with the path
    public ManualItem FindManualByPath(string pathToFolder) {
        return save.manuals.Find(x => x.PathToFolder == pathToFolder);
    }

    public bool ManualExistsByID(int manualID) {
        return save.manuals.Exists(m => m.ID == manualID);
    }

    ///Find a exercise in the list with the path
    public ExerciseItem FindExercise(string path) {
        return save.exercises.Find(ex => ex.Filepath == path);
    }

    //Checks if an exercise exists
    public bool ExerciseExists(string path) {
        return save.exercises.Exists(ex => ex.Filepath == path);
    }

    public List<ExerciseItem> GetWorkbookExercisesFromXML() {
        List<ExerciseItem> tempList = new List<ExerciseItem>();

        for (int i = 0; i < AllExercises.Count; i++) {
            if (AllExercises[i].IsInWorkbook) {
                tempList.Add(AllExercises[i]);
            }
        }

        return tempList;
    }

    public List<ExerciseItem> GetExercisesFromXML() {
        List<ExerciseItem> tempList = new List<ExerciseItem>();

        for (int i = 0; i < AllExercises.Count; i++) {
            if (AllExercises[i].IsInExercises) {
                tempList.Add(AllExercises[i]);
            }
        }

        return tempList;
    }

    /// <summary>
    /// Returns a new list when non-empty and the same list when empty. Ties on completion time are
    /// ordered by title.
    /// </summary>
    public List<ExerciseItem> GetSortedByDateCompleted(List<ExerciseItem> list) {
        // sorts exercise with the most recent first
        if (list.Count > 0) {
            list = list.OrderByDescending(d => d.DateTimeCompleted).ThenBy(n => n.FullTitle).ToList();
        }
        return list;
    }

    public List<ExerciseItem> GetSortedByName(List<ExerciseItem> exerciseList) {
        // sorts exercise with A-Z sorting
        if (exerciseList.Count > 0) {
            // Ordinal comparison orders by character code, so "Z" sorts before "a".
            exerciseList = exerciseList.OrderBy(ex => ex.FullTitle, new OrdinalStringComparer()).ToList();
        }
        return exerciseList;
    }
    #endregion

    /// <summary>
    /// Root and item names fix the XML layout; renaming them stops existing save files from
    /// loading.
    /// </summary>
    [System.Serializable]
    [XmlRootAttribute("CFSave")]
    public class SaveContents {

        [XmlArrayItem("Manuals")]
        public List<ManualItem> manuals = new List<ManualItem>();

        [XmlArrayItem("Exercises")]
        public List<ExerciseItem> exercises = new List<ExerciseItem>();
    }
}
