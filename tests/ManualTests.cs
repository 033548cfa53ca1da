// List, download, open, move an exercise to the workbook, delete a manual.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

/// <summary>
/// The class's tests share one ServerFixture, while SceneTest gives every test a new scene and data
/// folder, so each test logs in again with a new account.
/// </summary>
public class ManualTests : SceneTest, IClassFixture<ServerFixture>
{
    /// <summary>
    /// Passing server.Url to the base constructor puts that address into config.json as
    /// Web.MainUrl. The constructor runs once per test, but AddManual only rewrites the same
    /// folders with the same files, so the server's data stays the same.
    /// </summary>
    public ManualTests(ServerFixture server) : base(server.Url)
    {
        // Server order is by id; SectionManuals orders by school year (CP before CM2), then title.
        server.AddManual(3, "Zèbres", "CP");
        server.AddManual(5, "Addition", "CM2");
        server.AddManual(7, "Calcul", "CM2");
        // Manual 8 is not downloadable. The selection therefore shows three buttons, while the
        // saved list still holds all four manuals.
        server.AddManual(8, "Caché", "CP", downloadable: false);
    }

    /// <summary>
    /// The tests join names to this path by plain concatenation (UserPath + "7" for manual 7), so
    /// they rely on it ending with a separator.
    /// </summary>
    static string UserPath { get { return SaveManager.Instance.LocalUserPath; } }
    /// <summary>
    /// The buttons are looked up again on every read, so after the section rebuilds its list they
    /// reflect the new buttons.
    /// </summary>
    static ManualButton[] Buttons { get { return Screen<SectionManuals>().content.GetComponentsInChildren<ManualButton>(); } }
    static string[] Titles { get { return Buttons.Select(b => b.GetComponentInChildren<Text>().text).ToArray(); } }
    /// <summary>
    /// The save file is read from disk on each use, so asserts check what was actually written.
    /// </summary>
    static SaveManager.SaveContents SavedXml { get { return Saver.LoadFromDisk<SaveManager.SaveContents>(SaveManager.Instance.XMLExercises); } }

    /// <summary>Signs up and logs in through PinetCommunication (the sign-up form would log in twice).</summary>
    static void LogIn()
    {
        // A new Guid in "N" form makes an unused address on every call, so no two tests sign up
        // the same account on the shared server.
        string email = Guid.NewGuid().ToString("N") + "@example.org";
        PinetCommunication.Instance.RequestAccountCreation(email, "secret", "Léa", "Petit");
        PinetCommunication.Instance.Connect(email, "secret");
        pi_user user = GameManager.Instance.User;
        // RunUntil pumps engine frames for up to 20 seconds and returns false on timeout. A login
        // that never completes therefore fails the assert instead of hanging.
        Assert.True(RunUntil(() => SaveManager.CurrentUser == user && user.IsAuthenticated));
    }

    static void ListManuals()
    {
        Load(ContentHandler.MANUAL_SELECTION);
        // Three buttons means the list has arrived: four manuals minus the non-downloadable manual
        // 8.
        Assert.True(RunUntil(() => Buttons.Length == 3));
    }

    static void DownloadCalcul()
    {
        // Single throws unless exactly one button reads "Calcul". Clicking a manual that is not
        // yet downloaded starts its download.
        Buttons.Single(b => b.GetComponentInChildren<Text>().text == "Calcul").OnClick();
        // A downloaded manual moves to the top of the list, so "Calcul" in first place shows that
        // the download finished and the list was rebuilt.
        Assert.True(RunUntil(() => Titles[0] == "Calcul"));
    }

    /// <summary>Opens the downloaded manual 7 and waits until its index links are attached.</summary>
    static Browser OpenCalcul()
    {
        // After DownloadCalcul the first button is Calcul, so callers must download first.
        Buttons[0].OnClick();
        Engine.RunFrame();
        var browser = Screen<Browser>();
        // The index's exercise links use the "be" class written by AddManual. A script naming both
        // '.be' and CallGetClickedItem shows that the click handler is attached.
        Assert.True(RunUntil(() => browser.Scripts.Any(s => s.Contains("'.be'") && s.Contains("CallGetClickedItem"))));
        return browser;
    }

    [Fact]
    public void SelectionListsDownloadableManualsInOrderAndSavesThem()
    {
        LogIn();
        ListManuals();
        // CP comes before CM2, and within CM2 the order is by title: Zèbres, Addition, Calcul.
        Assert.Equal(new[] { "Zèbres", "Addition", "Calcul" }, Titles);
        Assert.False(Screen<SectionManuals>().noManual.activeSelf);
        // The ids are sorted before comparing because the save's order is not checked, only that
        // all four manuals, 8 included, were stored.
        Assert.Equal(new[] { 3, 5, 7, 8 }, SavedXml.manuals.Select(m => m.ID).OrderBy(i => i));

        // Back with the list saved: the buttons come from the save and the plain request's 401 is ignored.
        GameManager.Instance.User.Token = "bogus";
        Load(ContentHandler.SELECTION_MENU);
        // Only log lines written after this point count, so an "Unauthorized." line from an
        // earlier request cannot satisfy the check.
        int from = Debug.Lines.Count;
        Load(ContentHandler.MANUAL_SELECTION);
        Assert.Equal(new[] { "Zèbres", "Addition", "Calcul" }, Titles);
        Assert.True(RunUntil(() => Logged(from, "Unauthorized.")));
        // A false result after waiting 0.3 seconds means the relog popup never appeared.
        Assert.False(RunUntil(() => PopupShown("Token Expired Relog"), 0.3));
    }

    static bool Logged(int from, string line)
    {
        // Lines must match exactly, not just contain the text.
        for (int i = from; i < Debug.Lines.Count; i++) if (Debug.Lines[i] == line) return true;
        return false;
    }

    [Fact]
    public void NoManualSavedShowsTextsAndForcedRequestWithExpiredTokenAsksToRelog()
    {
        LogIn();
        // The token is broken before the first visit, when nothing is saved yet, so the request
        // made here meets the expired token.
        GameManager.Instance.User.Token = "bogus";
        Load(ContentHandler.MANUAL_SELECTION);
        var section = Screen<SectionManuals>();
        // With no saved list the empty-state panel shows its two texts at once, before the relog
        // popup appears.
        Assert.True(section.noManual.activeSelf);
        Assert.Equal(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.SECTION_MANUALS_EMPTY), section.noManualMainText.text);
        Assert.Equal(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.CONTACT_2), section.noManualEmail.text);

        Assert.True(RunUntil(() => PopupShown("Token Expired Relog")));
        Assert.Equal(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_RELOG), PopupText);
        // Confirming the relog popup and running one frame lands on the login screen.
        CurrentPopup.GetComponent<PopupRelog>().OnConfirm();
        Engine.RunFrame();
        Assert.Equal(ContentHandler.LOGIN_SCREEN, ContentHandler.Instance.CurrentScreenName);
    }

    [Fact]
    public void DownloadUnzipsIntoUserFolderAndShowsItDownloadedFirst()
    {
        LogIn();
        ListManuals();
        DownloadCalcul();
        string folder = UserPath + "7";
        // The archive is unpacked into a folder named by the manual id, keeping the communs and
        // medias subfolders.
        Assert.True(File.Exists(Path.Combine(folder, "index.html")));
        Assert.True(File.Exists(Path.Combine(folder, "communs", "classe_cahier.css")));
        Assert.True(File.Exists(Path.Combine(folder, "medias", "image.txt")));
        Assert.True(SavedXml.manuals.Single(m => m.ID == 7).IsDownloaded);
        Engine.RunFrame(); // the old buttons go at the end of the refresh's frame
        // The downloaded manual comes first, and the others keep their usual order behind it.
        Assert.Equal(new[] { "Calcul", "Zèbres", "Addition" }, Titles);
        // The delete button is shown only on a downloaded manual.
        Assert.True(Buttons[0].deleteButton.gameObject.activeSelf);
        Assert.False(Buttons[1].deleteButton.gameObject.activeSelf);
    }

    [Fact]
    public void OpenShowsIndexThenAttachesExerciseButtonsForAWebPageOnly()
    {
        LogIn();
        ListManuals();
        DownloadCalcul();
        Browser browser = OpenCalcul();
        Assert.Equal(ContentHandler.MANUAL_WEBVIEW, ContentHandler.Instance.CurrentScreenName);
        Assert.Equal(UserPath + "7/index.html", browser.Url);
        Assert.Equal(7, ContentHandler.Instance.CurrentManualID);

        // Simulates a click on an .html link: the exercise's close and move buttons get wired by
        // injected scripts.
        browser.CallFunction("CallGetClickedItem", "ex1.html");
        Assert.Contains(browser.Scripts, s => s.Contains("#cahier_bouton_fermer"));
        Assert.Contains(browser.Scripts, s => s.Contains("id='" + WebviewManager.JS_BUTTON_MOVE_NAME + "'"));

        // The pdf is a script that records its own path when started, so the test can see that the
        // document was opened.
        string opened = WriteRecordingDocument(UserPath + "7/doc.pdf");
        int scripts = browser.Scripts.Count;
        browser.CallFunction("CallGetClickedItem", "doc.pdf");
        // A link that is not a web page adds no scripts, and a popup offers the move instead.
        Assert.Equal(scripts, browser.Scripts.Count);
        Assert.True(RunUntil(() => PopupShown("External Exercise to Move")));
        Assert.True(RunUntil(() => File.Exists(opened), 5));
        Assert.Equal(UserPath + "7/doc.pdf", File.ReadAllText(opened).Trim());

        CurrentPopup.GetComponent<ExternalExerciseToWorkbook>().OnConfirm();
        ExerciseItem moved = SavedXml.exercises.Single();
        Assert.True(moved.IsInWorkbook && moved.BookID == 7);
        Assert.True(File.Exists(moved.Filepath));
        Assert.Equal(Path.Combine(UserPath + "7_doc", "doc.pdf"), Path.GetFullPath(moved.Filepath));
    }

    [Fact]
    public void MoveButtonCopiesExerciseToWorkbookWithItsAnswers()
    {
        LogIn();
        ListManuals();
        DownloadCalcul();
        Browser browser = OpenCalcul();
        browser.CallFunction("CallGetClickedItem", "ex1.html");
        browser.Url = UserPath + "7/ex1.html"; // the link's own navigation
        Engine.RunFrame();
        // __cfOnItemSetted__ stands in for the page's storage callback. While a manual page is
        // open, its values go to the temporary store file.
        browser.CallFunction("__cfOnItemSetted__", "ex1_answer", "42");
        browser.CallFunction("__cfOnItemSetted__", "ex1_draft", "4");
        browser.CallFunction("__cfOnRemoveItem__", "ex1_draft"); // from the store the page uses
        Assert.Equal(new[] { "ex1_answer" }, Storage(UserPath + "HTML_Local_Storage_Temp.cfm").Keys);

        // Moving copies the exercise together with the shared communs and medias folders into
        // 7_ex1.
        browser.CallFunction("CallMoveToCahier");
        string copy = UserPath + "7_ex1";
        Assert.True(File.Exists(Path.Combine(copy, "ex1.html")));
        Assert.True(File.Exists(Path.Combine(copy, "communs", "classe_cahier.css")));
        Assert.True(File.Exists(Path.Combine(copy, "medias", "image.txt")));
        Assert.True(PopupShown("Exercise Moved"));
        ExerciseItem moved = SavedXml.exercises.Single();
        Assert.True(moved.IsInWorkbook && moved.IsInManuals && moved.BookID == 7);
        Assert.Equal(DateTime.Today, moved.DateTimeCompleted.Date);
        Assert.Equal(Path.Combine(copy, "ex1.html"), Path.GetFullPath(moved.Filepath));

        // After the move, the temporary store's keys are in the main store and the temporary file
        // is empty.
        Assert.Equal(new[] { "ex1_answer" }, Storage(UserPath + "HTML_Local_Storage.cfm").Keys);
        Assert.Empty(Storage(UserPath + "HTML_Local_Storage_Temp.cfm"));
    }

    static Dictionary<string, byte[]> Storage(string path)
    {
        // Both store files hold a BinaryFormatter-serialized Dictionary<string, byte[]>. The using
        // block closes the file so the program can write it again.
        using (var file = File.OpenRead(path)) return (Dictionary<string, byte[]>)new BinaryFormatter().Deserialize(file);
    }

    [Fact]
    public void DeleteAsksThenRemovesFolderOrKeepsItOnCancel()
    {
        LogIn();
        ListManuals();
        DownloadCalcul();
        string folder = UserPath + "7";
        var section = Screen<SectionManuals>();

        Buttons[0].OnDeleteClicked();
        // The confirmation popup only exists after a frame has run.
        Engine.RunFrame();
        Assert.True(PopupShown("Confirm Delete"));
        Assert.Equal(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.POPUP_DELETE_MANUAL), PopupText);
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnCancel();
        // Cancelling clears the pending item and leaves the folder in place.
        Assert.Null(section.ItemToDelete);
        Assert.True(Directory.Exists(folder));

        Buttons[0].OnDeleteClicked();
        Engine.RunFrame();
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnConfirm();
        // Confirming removes the folder and marks the manual as not downloaded in the save.
        Assert.False(Directory.Exists(folder));
        Assert.False(SavedXml.manuals.Single(m => m.ID == 7).IsDownloaded);
    }
}

/// <summary>The server is unreachable during a download.</summary>
public class ManualOfflineTests : SceneTest
{
    [Fact]
    public void DownloadWithServerUnreachableShowsConnectionError()
    {
        // The manual is saved straight into SaveManager, so the section has a button to click
        // without any login. The base constructor's default main URL is used.
        SaveManager.Instance.SaveNewManual(new pi_manual { Id = 4, Title = "Géométrie", SchoolYear = "CE2", Downloadable = true });
        Load(ContentHandler.MANUAL_SELECTION);
        Screen<SectionManuals>().content.GetComponentInChildren<ManualButton>().OnClick();
        Assert.True(RunUntil(() => PopupShown("Notification Generic")));
        Assert.Equal(CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.ERROR_CONNECTING_TO_SERVER), PopupText);
        // A failed download leaves the manual marked as not downloaded.
        Assert.False(SaveManager.Instance.FindManualByID(4).IsDownloaded);
    }
}
