// Workbook days, saves taking turns, teacher comments, page storage and
// WebviewJSRegistering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;

public class WorkbookTests : SceneTest
{
    /// <summary>
    /// Each test starts with the scene's user given Id 42.
    /// </summary>
    public WorkbookTests() { GameManager.Instance.User.Id = 42; }

    /// <summary>Writes &lt;user&gt;/name/name.html, moves it to the workbook, dated `done` when given.</summary>
    static ExerciseItem AddToWorkbook(string name, DateTime? done = null)
    {
        string folder = SaveManager.Instance.LocalUserPath + name;
        Directory.CreateDirectory(folder);
        File.WriteAllText(folder + "/" + name + ".html", "<html><head><title>" + name + "</title></head><body></body></html>");
        // MoveToCahier receives only the file name, while FindExercise needs the full path. The
        // date is changed afterwards and saved again so the file keeps it.
        SaveManager.Instance.MoveToCahier(name + ".html");
        ExerciseItem item = SaveManager.Instance.FindExercise(folder + "/" + name + ".html");
        if (done.HasValue) item.DateTimeCompleted = done.Value;
        SaveManager.Instance.SaveExercisesXML();
        return item;
    }

    static SectionWorkbook Book { get { return Screen<SectionWorkbook>(); } }

    static string[] Titles()
    {
        return Book.exercisesListContent.GetComponentsInChildren<ExerciseButton>().Select(b => b.buttonText.text).ToArray();
    }

    static byte Alpha(string title)
    {
        // The colour is read as Color32, so alpha is compared as a 0–255 byte.
        return ((Color32)Book.exercisesListContent.GetComponentsInChildren<ExerciseButton>().First(b => b.buttonText.text == title).image.color).a;
    }

    static void Close()
    {
        ContentHandler.Instance.ClearMainContent();
        // The frame lets the old screen go before another is loaded.
        Engine.RunFrame();
    }

    static Browser Open(string screen, string page)
    {
        Close();
        ContentHandler.Instance.LoadContent(screen, page);
        Engine.RunFrame();
        return Screen<Browser>();
    }

    static string StorePath { get { return SaveManager.Instance.LocalUserPath + "HTML_Local_Storage.cfm"; } }

    static string[] StoredKeys()
    {
        // Keys are sorted, so the asserts do not depend on the dictionary's order.
        using (FileStream file = File.OpenRead(StorePath))
            return ((Dictionary<string, byte[]>)new BinaryFormatter().Deserialize(file)).Keys.OrderBy(k => k).ToArray();
    }

    // the latest day first; days are calendar days whatever the time; previous and next go to the
    // nearest day with work; buttons are half-alpha until corrected.
    [Fact]
    public void BookViewShowsLatestDayThenPreviousAndNext()
    {
        // One minute before midnight counts as yesterday, while Calcul at 00:01 and Lecture at
        // 23:00 both belong to today.
        AddToWorkbook("Dictée", DateTime.Today.AddMinutes(-1));
        AddToWorkbook("Vieux", DateTime.Today.AddDays(-4));
        ExerciseItem corrected = AddToWorkbook("Calcul", DateTime.Today.AddMinutes(1));
        corrected.IsCorrected = true;
        AddToWorkbook("Lecture", DateTime.Today.AddHours(23));
        Load(ContentHandler.WORKBOOK_BOOK_VIEW);

        Assert.Equal(DateFrench.ConvertDateToString(DateTime.Today), Book.dayLabel.text);
        // Within a day, buttons follow completion time, so Calcul comes before Lecture.
        Assert.Equal(new[] { "Calcul", "Lecture" }, Titles());
        // An uncorrected exercise shows at alpha 127, a corrected one at 255.
        Assert.Equal(127, Alpha("Lecture"));
        Assert.Equal(255, Alpha("Calcul"));
        // Previous is enabled because older days have work; Next is disabled on the latest day.
        Assert.True(Book.buttonPrev.interactable);
        Assert.False(Book.buttonNext.interactable);

        Book.OnPreviousClicked();
        Engine.RunFrame();
        Assert.Equal(DateFrench.ConvertDateToString(DateTime.Today.AddDays(-1)), Book.dayLabel.text);
        Assert.Equal(new[] { "Dictée" }, Titles());
        Book.OnPreviousClicked();
        Engine.RunFrame();
        // Previous skips the empty days 2 and 3 back and reaches day 4, the oldest, where Previous
        // turns off.
        Assert.Equal(DateFrench.ConvertDateToString(DateTime.Today.AddDays(-4)), Book.dayLabel.text);
        Assert.False(Book.buttonPrev.interactable);
        Assert.True(Book.buttonNext.interactable);

        Book.OnNextClicked();
        Engine.RunFrame();
        Assert.Equal(new[] { "Dictée" }, Titles());
        Book.OnNextClicked();
        Engine.RunFrame();
        Assert.Equal(new[] { "Calcul", "Lecture" }, Titles());
    }

    // the task thread saves the list while the main thread saves a move; reads wait too.
    [Fact]
    public void SavesFromTwoThreadsTakeTurns()
    {
        AddToWorkbook("Ex");
        var errors = new List<Exception>();
        // Each thread saves and reads 100 times. Any exception is collected under a lock, since
        // both threads add to the same list.
        Action save = () =>
        {
            try
            {
                for (int i = 0; i < 100; i++)
                {
                    SaveManager.Instance.SaveExercisesXML();
                    Saver.LoadFromDisk<SaveManager.SaveContents>(SaveManager.Instance.XMLExercises);
                }
            }
            catch (Exception e) { lock (errors) errors.Add(e); }
        };
        var worker = new System.Threading.Thread(() => save());
        worker.Start();
        save();
        worker.Join();
        // An empty list means no save or read collided with the other thread's.
        Assert.Empty(errors);
    }

    [Fact]
    public void TeacherCommentsPerPageAreSavedAndQuitReturnsToTheDay()
    {
        DateTime day = DateTime.Today.AddDays(-2);
        AddToWorkbook("Problème", day.AddHours(10));
        // Autre is dated now, so the book opens on today and one Previous reaches the Problème
        // day.
        AddToWorkbook("Autre");
        Load(ContentHandler.WORKBOOK_BOOK_VIEW);
        Book.OnPreviousClicked();
        Engine.RunFrame();
        // The first button opens Problème in the workbook webview.
        Book.exercisesListContent.GetComponentInChildren<Button>().onClick.Invoke();
        Engine.RunFrame();

        Assert.Equal(ContentHandler.WORKBOOK_WEBVIEW, ContentHandler.Instance.CurrentScreenName);
        var browser = Screen<Browser>();
        var webview = Screen<WebviewManager>();
        InputField comment = webview.commentBox.commentInput;
        Assert.Contains("$('#cright').click(function () { CallClickedNext (); })", browser.Scripts);
        Assert.Contains("$('#fleche').click(function () { CallClickedNext (); })", browser.Scripts);
        Assert.Contains("$('#cleft').click(function () { CallClickedBack (); })", browser.Scripts);
        Assert.Equal(0, webview.CurrentPage);
        Assert.Equal("Observations: ", comment.text);

        browser.CallFunction("CallClickedNext");
        Assert.Equal(1, webview.CurrentPage);
        comment.text = "Observations: très bien";
        // OnEndTyping writes at once. The saved list holds one comment per page reached, and the
        // changed text marks the exercise corrected.
        webview.commentBox.OnEndTyping();
        var saved = Saver.LoadFromDisk<SaveManager.SaveContents>(SaveManager.Instance.XMLExercises).exercises.Single(e => e.Key == "Problème");
        Assert.Equal(new[] { "Observations: ", "Observations: très bien" }, saved.TeachersComments);
        Assert.True(saved.IsCorrected);

        browser.CallFunction("CallClickedBack");
        // Going back shows page 0's default comment, and coming forward again shows page 1's saved
        // text.
        Assert.Equal("Observations: ", comment.text);
        browser.CallFunction("CallClickedNext");
        Assert.Equal("Observations: très bien", comment.text);

        browser.CallFunction("CallAskedToQuitWebview");
        Engine.RunFrame();
        Assert.Equal(ContentHandler.WORKBOOK_BOOK_VIEW, ContentHandler.Instance.CurrentScreenName);
        Assert.Equal(DateFrench.ConvertDateToString(day), Book.dayLabel.text);
        // Quitting returns to the exercise's own day, where it now shows at full alpha as
        // corrected.
        Assert.Equal(255, Alpha("Problème"));
    }

    // back stops at page 0; the page moves on Next itself and answers the .pagefin check for the page it
    // then shows, on a later frame; next reaches the last of 3 pages and stops there; one comment a page;
    // restart goes back to page 0; leaving the default text does not mark the exercise corrected.
    [Fact]
    public void PagesStopAtEndsAndDefaultCommentIsNoCorrection()
    {
        ExerciseItem item = AddToWorkbook("Ex");
        Load(ContentHandler.WORKBOOK_BOOK_VIEW);
        Book.exercisesListContent.GetComponentInChildren<ExerciseButton>().OnWebClicked();
        Engine.RunFrame();
        var browser = Screen<Browser>();
        var webview = Screen<WebviewManager>();
        InputField comment = webview.commentBox.commentInput;
        int shown = 0;
        // the page shows .pagefin on its last page, 2
        browser.AnswerScript = script => script == "$('.pagefin').css('display')" ? (shown == 2 ? "block" : "none") : "";

        browser.CallFunction("CallClickedBack");
        Assert.Equal(0, webview.CurrentPage);
        // A text that differs from the default only by an extra space still does not mark the
        // exercise corrected.
        webview.commentBox.commentInput.text = "Observations:  ";
        webview.commentBox.OnEndTyping();
        Assert.False(item.IsCorrected);
        for (shown = 1; shown <= 2; shown++)
        {
            browser.CallFunction("CallClickedNext");
            Engine.RunFrame();
            Assert.Equal(shown, webview.CurrentPage);
            // Every newly reached page starts with the default comment.
            Assert.Equal("Observations: ", comment.text);
            comment.text = "Observations: page " + shown;
            webview.commentBox.OnEndTyping();
        }
        shown = 2;
        browser.CallFunction("CallClickedNext");
        Engine.RunFrame();
        // Next on the last page keeps page 2 and its comment.
        Assert.Equal(2, webview.CurrentPage);
        Assert.Equal("Observations: page 2", comment.text);
        Assert.Equal(new[] { "Observations:  ", "Observations: page 1", "Observations: page 2" }, item.TeachersComments);

        // Restarting wires the callbacks again and resets to page 0.
        browser.CallFunction("CallAttachCallbacksToExercise");
        Assert.Equal(0, webview.CurrentPage);
    }

    [Fact]
    public void PageStorageIsKeptAndSetAgainOnNextLoad()
    {
        string page = AddToWorkbook("Ex").Filepath;
        Browser browser = Open(ContentHandler.EXERCISES_WEBVIEW, page);
        browser.CallFunction("__cfOnItemSetted__", "Ex", "{\"q1\":\"4\"}");
        browser.CallFunction("__cfOnItemSetted__", "Other", "x");
        // Setting the same key twice keeps the last value, and StoredKeys reads the file, so each
        // callback is written at once.
        browser.CallFunction("__cfOnItemSetted__", "Other", "y");
        browser.CallFunction("__cfOnItemSetted__", "Gone", "z");
        browser.CallFunction("__cfOnRemoveItem__", "Gone");
        Assert.Equal(new[] { "Ex", "Other" }, StoredKeys());

        browser = Open(ContentHandler.EXERCISES_WEBVIEW, page);
        // On the next open the store is sent as one script: clear first, then a setItem per key,
        // with the JSON escaped inside the string.
        string init = browser.Scripts.First(s => s.StartsWith("window.localStorage.clear();"));
        Assert.Contains("window.localStorage.setItem(\"Ex\",\"{\\\"q1\\\":\\\"4\\\"}\");", init);
        Assert.Contains("window.localStorage.setItem(\"Other\",\"y\");", init);
        Assert.DoesNotContain("Gone", init);

        // Clear empties the file, so the next open sets no items.
        browser.CallFunction("__cfOnClear__");
        Assert.Empty(StoredKeys());
        browser = Open(ContentHandler.EXERCISES_WEBVIEW, page);
        Assert.DoesNotContain(browser.Scripts, s => s.Contains("setItem(\""));
    }

    // the loader made at "Selection Menu" opens the first exercise, sets the store into it, then goes.
    [Fact]
    public void SelectionMenuLoaderOpensFirstExerciseThenDestroysItself()
    {
        string page = AddToWorkbook("Ex").Filepath;
        // The store gets a value before the selection menu is loaded.
        Open(ContentHandler.EXERCISES_WEBVIEW, page).CallFunction("__cfOnItemSetted__", "Ex", "1");
        Close();

        Load(ContentHandler.SELECTION_MENU);
        var loader = UnityEngine.Object.FindObjectOfType<WebviewLocalStorageInit>();
        Browser browser = loader.GetComponent<Browser>();
        // The loader opens the first exercise and puts the stored items into that page.
        Assert.Equal(page, browser.Url);
        Assert.Contains(browser.Scripts, s => s.Contains("window.localStorage.setItem(\"Ex\",\"1\");"));
        Engine.RunFrames(15);
        Assert.True(loader != null);
        // The loader is still alive after 15 frames and gone by 25.
        Engine.RunFrames(10);
        Assert.True(loader == null);
    }

    [Fact]
    public void DeleteExerciseSaveRemovesOnlyThatExercisesKey()
    {
        ExerciseItem item = AddToWorkbook("Ex");
        Browser browser = Open(ContentHandler.EXERCISES_WEBVIEW, item.Filepath);
        // The exercise's key comes from IOOperations, as DeleteExerciseSave would compute it.
        browser.CallFunction("__cfOnItemSetted__", IOOperations.GetHTMLExerciseKey(item.Filepath), "1");
        browser.CallFunction("__cfOnItemSetted__", "Other", "2");
        Close();

        SaveManager.Instance.DeleteExerciseSave(item);
        Assert.Equal(new[] { "Other" }, StoredKeys());
    }

    static WebviewJSRegistering JSRegistering(string section, string page)
    {
        // The section is set before the view is built because the scripts registered differ by
        // section.
        Section.CurrentSection = section;
        var go = new GameObject("Registering View");
        go.AddComponent<Browser>().Url = page;
        var view = go.AddComponent<WebviewJSRegistering>();
        view.commentBox = go.AddComponent<CommentBox>();
        view.commentBox.commentInput = go.AddComponent<InputField>();
        // Builds a bare view outside ContentHandler; the frame lets the components start.
        Engine.RunFrame();
        return view;
    }

    [Fact]
    public void JSRegisteringBindsExerciseButtonsAndPrints()
    {
        string page = AddToWorkbook("Ex").Filepath;
        Browser browser = JSRegistering(Section.EXERCISES, page).GetComponent<Browser>();
        Engine.RunFrame();
        foreach (string call in new[] { "#cahier_bouton_fermer').click(function () { onClickOnQuit()",
                 "#cahier_bouton_imprimer').click(function () { onClickOnPrint(", "#cahier_bouton_revenir').click(function () { onClickOnRestart(",
                 "#cahier_bouton_reset').click(function () { onClickOnErase (" })
            Assert.Contains(browser.Scripts, s => s.Contains(call));
        int insert = browser.Scripts.FindIndex(s => s.Contains("id='cahier_bouton_move'") && s.Contains("insertBefore('#cahier_bouton_fermer')"));
        // The move button is inserted before the close button, and its click binding comes after
        // that insert.
        Assert.True(insert >= 0 && browser.Scripts.IndexOf("$('#cahier_bouton_move').click(function () { onClickOnMove()})") > insert);

        browser.CallFunction("onClickOnPrint", "<div id=\"print\">12 + 30 = 42\n\\ 6</div>");
        string print = Path.Combine(Path.GetDirectoryName(page), "print.html");
        // Print writes print.html next to the page with the given HTML as its body, newline and
        // backslash unchanged, then opens it.
        Assert.Contains("<body><div id=\"print\">12 + 30 = 42\n\\ 6</div></body>", File.ReadAllText(print));
        Assert.Contains(print, Application.OpenedURLs);
    }

    [Fact]
    public void JSRegisteringInWorkbookBindsNextBackAndHidesErase()
    {
        string page = AddToWorkbook("Ex").Filepath;
        ContentHandler.Instance.WebviewUrl = page;
        Browser browser = JSRegistering(Section.WORKBOOK, page).GetComponent<Browser>();
        Assert.Contains("$('#cright').click(function () { onNextClicked()})", browser.Scripts);
        Assert.Contains("$('#fleche').click(function () { onNextClicked()})", browser.Scripts);
        Assert.Contains("$('#cleft').click(function () { onBackClicked()})", browser.Scripts);
        // In the workbook, Erase is hidden and no Move button is added.
        Assert.Contains("$('#cahier_bouton_reset').hide()", browser.Scripts);
        Assert.DoesNotContain(browser.Scripts, s => s.Contains("cahier_bouton_move"));
    }
}
