// The exercises screen, imports through the real Windows Forms dialog,
// delete, open, print and reimport, for a user set on GameManager.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;
using WF = System.Windows.Forms;

/// <summary>
/// Tests of the exercises screen. The constructor sets user id 5 before reading LocalUserPath, so
/// the path is read with that user in place. It also creates a "usb" folder under Root, which acts
/// as the drive the pupil imports from.
/// </summary>
public class ExerciseTests : SceneTest
{
    /// <summary>
    /// Paths are built by plain concatenation with user (user + "devoir.pdf"), so the tests take it
    /// to end with a separator.
    /// </summary>
    readonly string user, usb;

    public ExerciseTests()
    {
        GameManager.Instance.User.Id = 5;
        user = SaveManager.Instance.LocalUserPath;
        usb = Path.Combine(Root, "usb");
        Directory.CreateDirectory(usb);
    }

    /// <summary>
    /// A web exercise is listed under its title rather than its file name, so the tests use this to
    /// give each page a known title, for example "Moulin" for page.html.
    /// </summary>
    static string Page(string title) { return "<html><head><title>" + title + "</title></head><body></body></html>"; }

    /// <summary>Puts a file where an import leaves it (a page in its own folder) and records it.</summary>
    void Add(string name, string content = "x")
    {
        // Web files get a folder named after their stem: "page.html" lands at user +
        // "page/page.html", while "devoir.pdf" stays at user + "devoir.pdf".
        string folder = name.IsWebPath() ? user + Path.GetFileNameWithoutExtension(name) + "/" : user;
        Directory.CreateDirectory(folder);
        File.WriteAllText(folder + name, content);
        // Without this record, the exercise list and the saved XML would not know about the file.
        SaveManager.Instance.SaveNewImportedExercise(name);
    }

    static SectionExercises Exercises { get { return Screen<SectionExercises>(); } }

    static List<ExerciseButton> Buttons()
    {
        // One frame is run first so that buttons created or destroyed by the last action are
        // settled before the children are read. Destroy in Unity takes effect at the end of the
        // frame.
        Engine.RunFrame();
        // The children are read in transform order, which is the order the list shows.
        return Exercises.objectList.transform.Cast<Transform>().Select(t => t.GetComponent<ExerciseButton>()).ToList();
    }

    static string Logos(ExerciseButton b)
    {
        // The letters are always in W, G, P order, so a PDF gives "P", a Word file gives "W" and a
        // web page gives "".
        return (b.wordLogo.activeSelf ? "W" : "") + (b.geoGebraLogo.activeSelf ? "G" : "") + (b.pdfLogo.activeSelf ? "P" : "");
    }

    static string Message(CFMessages.CodeNameEnum code) { return CFMessages.Instance.GetMessageByCodeName(code); }

    /// <summary>
    /// Static, so a test can read it after the dialog has closed. It holds the folder box text from
    /// the first tick that found the dialog.
    /// </summary>
    static string lookIn;

    /// <summary>
    /// Answers the next file dialog as a pupil would: notes the folder it opened at, opens the folder
    /// (if given), types the names once the dialog shows that folder, and clicks Open. Forms still
    /// open 5 s after the dialog showed (an error box) are closed, so a failure cannot hang the run.
    /// </summary>
    static void AnswerDialog(string folder, params string[] names)
    {
        // The timer polls every 50 ms. The guard only starts once a visible form is found, so its
        // 5 s count from when the dialog showed, not from this call.
        var timer = new WF.Timer { Interval = 50 };
        var guard = new WF.Timer { Interval = 5000 };
        // Forms are closed newest first, so a box on top of the dialog goes before the dialog
        // itself.
        guard.Tick += (s, e) => { guard.Stop(); timer.Stop(); foreach (WF.Form f in WF.Application.OpenForms.Cast<WF.Form>().Reverse().ToList()) f.Close(); };
        // Reset on each call so a value from an earlier dialog cannot satisfy a later assertion.
        lookIn = null;
        timer.Tick += (s, e) =>
        {
            WF.Form form = WF.Application.OpenForms.Cast<WF.Form>().FirstOrDefault(f => f.Visible);
            // While nothing is visible yet, the tick returns and the timer keeps polling.
            if (form == null) return;
            if (!guard.Enabled) guard.Start();
            var controls = form.Controls.Cast<WF.Control>().ToList();
            // Holds only the shown folder's own name, which is why the check below compares it
            // with Path.GetFileName(folder).
            string shown = controls.First(c => c.GetType().Name == "DirComboBox").Text;
            // The file name box is taken to be the last plain ComboBox among the dialog's
            // controls.
            WF.Control fileName = controls.Last(c => c.GetType() == typeof(WF.ComboBox));
            WF.Button open = controls.OfType<WF.Button>().First(b => b.Text == "Open");
            if (lookIn == null)
            {
                lookIn = shown;
                // With a folder given, its full path is typed as the name and Open is clicked to
                // move the dialog there. Later ticks wait below until the folder box shows it.
                if (folder != null)
                {
                    fileName.Text = folder;
                    open.PerformClick();
                }
            }
            // For example, with folder ".../usb", ticks return until the box shows "usb". With a
            // null folder, nothing waits, and the names are typed in whatever folder the dialog
            // opened at.
            if (folder != null && shown != Path.GetFileName(folder)) return;
            timer.Stop();
            // Each name is quoted and the names are joined by spaces, the form that selects
            // several files: "\"page.html\" \"devoir.pdf\"".
            fileName.Text = string.Join(" ", names.Select(n => "\"" + n + "\""));
            open.PerformClick();
            // The guard is stopped only after Open is clicked, so it fires only if this point is
            // not reached within 5 s of the dialog showing.
            guard.Stop();
        };
        // The timer must be running before the import call, because that call shows the dialog and
        // returns only once it is answered. Timer ticks reach the handlers through the dialog's
        // message loop.
        timer.Start();
    }

    [Fact]
    public void ListIsSortedByNameWithLogosOrEmptyText()
    {
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        // With nothing imported, the list shows the empty text, and that text comes from
        // CFMessages.
        Assert.True(Exercises.noExerciseText.activeSelf);
        Assert.Equal(Message(CFMessages.CodeNameEnum.SECTION_EXERCISES_EMPTY), Exercises.noExerciseText.GetComponent<UnityEngine.UI.Text>().text);

        // Six files are recorded, but five names are expected below: index.html is not listed.
        Add("apple.pdf"); Add("Zoo.docx"); Add("figure.ggb"); Add("Lune.odt"); Add("page.html", Page("Moulin")); Add("index.html", Page("Sommaire"));
        // A refresh is needed because the files were added after the screen loaded.
        Exercises.RefreshExerciseButtons();
        List<ExerciseButton> buttons = Buttons();
        Assert.False(Exercises.noExerciseText.activeSelf);
        // The order is ordinal, so capitals come first: "Zoo" comes before "apple". page.html
        // appears as "Moulin", its title.
        Assert.Equal(new[] { "Lune", "Moulin", "Zoo", "apple", "figure" }, buttons.Select(b => b.buttonText.text));
        // Both .odt and .docx get the W logo, .ggb gets G, .pdf gets P, and the web page gets
        // none.
        Assert.Equal(new[] { "W", "", "W", "P", "G" }, buttons.Select(Logos));
    }

    [Fact]
    public void ImportFilesThroughTheDialog()
    {
        File.WriteAllText(Path.Combine(usb, "page.html"), Page("Moulin"));
        // The page has sibling communs and medias folders. The import copies them into the page's
        // own folder, as the checks below show.
        Directory.CreateDirectory(Path.Combine(usb, "communs"));
        Directory.CreateDirectory(Path.Combine(usb, "medias"));
        File.WriteAllText(Path.Combine(usb, "communs", "style.css"), "body {}");
        File.WriteAllText(Path.Combine(usb, "medias", "image.png"), "png");
        File.WriteAllText(Path.Combine(usb, "devoir.pdf"), "%PDF");
        File.WriteAllText(Path.Combine(usb, "lettre.docx"), "docx");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);

        // The answer is set up before the click, because the click opens the dialog and waits for
        // it.
        AnswerDialog(usb, "page.html", "devoir.pdf", "lettre.docx");
        Exercises.OnImportFromUSBClicked();

        foreach (string file in new[] { "page/page.html", "page/communs/style.css", "page/medias/image.png", "devoir.pdf", "lettre.docx" })
            Assert.True(File.Exists(user + file), file);
        // There is one record per selected file (three), not one per copied style or image file.
        Assert.Equal(3, SaveManager.Instance.GetExercisesFromXML().Count);
        Assert.True(File.Exists(SaveManager.Instance.XMLExercises));
        List<ExerciseButton> buttons = Buttons();
        Assert.Equal(new[] { "Moulin", "devoir", "lettre" }, buttons.Select(b => b.buttonText.text));
        Assert.Equal(new[] { "", "P", "W" }, buttons.Select(Logos));
    }

    [Fact]
    public void ImportOfANameAlreadyThereShowsWhereItIs()
    {
        // Add writes "x", so the check below can tell whether the USB copy ("other") overwrote it.
        Add("devoir.pdf");
        File.WriteAllText(Path.Combine(usb, "devoir.pdf"), "other");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);

        // ImportFile is called directly, without a dialog. A name already in the list opens a
        // popup instead of copying.
        Exercises.ImportFile(Path.Combine(usb, "devoir.pdf"));
        Assert.True(PopupShown("Exercise Exists"));
        // The popup text is the message, a newline, then the stem in bold and in quotes.
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_EXISTS_IN_EXERCISES) + "\n<b>\"devoir\"</b>", PopupText);
        Assert.Equal("x", File.ReadAllText(user + "devoir.pdf"));
        // Neither the file nor the record list changes.
        Assert.Single(SaveManager.Instance.AllExercises);

        SaveManager.Instance.MoveToCahier("devoir.pdf");
        SaveManager.Instance.AllExercises[0].DateTimeCompleted = new DateTime(2026, 12, 14, 9, 30, 0);
        // Once the exercise is in the workbook, the same import opens a different popup. It gives
        // the completion date in French long form (weekday, day, month name, year) followed by the
        // reset suggestion.
        Exercises.ImportFile(Path.Combine(usb, "devoir.pdf"));
        Assert.True(PopupShown("Exercise Exists In Workbook"));
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_EXISTS_IN_WORKBOOK) + " lundi 14 décembre 2026. " + Message(CFMessages.CodeNameEnum.POPUP_SUGGEST_EXERCISE_RESET), PopupText);
        Assert.Single(SaveManager.Instance.AllExercises);
    }

    [Fact]
    public void TitleFallsBackToTheFileNameAndAFileUrlGivesItsFolder()
    {
        string page = Path.Combine(usb, "sans-titre.html");
        // A blank title falls back to the file stem.
        File.WriteAllText(page, "<html><head><title> </title></head></html>");
        Assert.Equal("sans-titre", IOOperations.GetHtmlTitle(page, null));
        // The tag is found whatever its case and attributes. The text is trimmed and &amp; is
        // decoded.
        File.WriteAllText(page, "<TITLE lang='fr'>\n Fractions &amp; décimaux </TITLE>");
        Assert.Equal("Fractions & décimaux", IOOperations.GetHtmlTitle(page, null));
        // A missing file also falls back to its stem, "absent".
        Assert.Equal("absent", IOOperations.GetHtmlTitle(Path.Combine(usb, "absent.html"), null));
        // A file URL gives back the folder of the file it points to.
        Assert.Equal(usb, IOOperations.GetCurrentPathToThisFolder(new Uri(page).AbsoluteUri));
    }

    [Fact]
    public void ReimportBringsAWorkbookExerciseBack()
    {
        Add("page.html", Page("Moulin"));
        // The exercise is moved to the workbook and corrected with a comment, so it is absent from
        // the list until reimported.
        SaveManager.Instance.MoveToCahier("page.html");
        ExerciseItem item = SaveManager.Instance.AllExercises[0];
        item.IsCorrected = true;
        item.TeachersComments.Add("Observations: bien");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        Assert.Empty(Buttons());
        File.WriteAllText(Path.Combine(usb, "page.html"), Page("Moulin"));

        Exercises.ImportFile(Path.Combine(usb, "page.html"));
        // Confirming the reimport popup puts the exercise back in the list and clears the workbook
        // flag, the correction and the comments. The assertions below check each of these.
        CurrentPopup.GetComponent<PopupExerciseReimport>().OnConfirm();

        Assert.True(item.IsInExercises);
        Assert.False(item.IsInWorkbook || item.IsCorrected);
        Assert.Empty(item.TeachersComments);
        Assert.Equal(new[] { "Moulin" }, Buttons().Select(b => b.buttonText.text));
        // The change is also written to the XML file on disk, not only kept in memory.
        Assert.Contains("<IsInExercises>true</IsInExercises>", File.ReadAllText(SaveManager.Instance.XMLExercises));
    }

    [Fact]
    public void ZipIsUnzippedInTheCacheAndOnlyItsExerciseImported()
    {
        // The archive holds serie/exo.html with its communs folder, an index.html at the top and a
        // nested niveau2.zip. A second archive, autre.zip, is picked in the same dialog.
        string content = Path.Combine(Root, "zip");
        Directory.CreateDirectory(Path.Combine(content, "serie", "communs"));
        File.WriteAllText(Path.Combine(content, "serie", "exo.html"), Page("Fractions"));
        File.WriteAllText(Path.Combine(content, "serie", "communs", "style.css"), "body {}");
        File.WriteAllText(Path.Combine(content, "index.html"), Page("Sommaire"));
        // selected together with another archive, and holding one
        string inner = Path.Combine(Root, "inner"), other = Path.Combine(Root, "other");
        Directory.CreateDirectory(inner);
        Directory.CreateDirectory(other);
        File.WriteAllText(Path.Combine(inner, "calcul.pdf"), "%PDF");
        File.WriteAllText(Path.Combine(other, "lettre.docx"), "docx");
        ZipFile.CreateFromDirectory(inner, Path.Combine(content, "niveau2.zip"));
        ZipFile.CreateFromDirectory(other, Path.Combine(usb, "autre.zip"));
        string zip = Path.Combine(usb, "serie.zip");
        ZipFile.CreateFromDirectory(content, zip);
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);

        AnswerDialog(usb, "serie.zip", "autre.zip");
        Exercises.OnImportFromUSBClicked();
        // The loading popup is up right after the click. RunUntil then has to see it go, or the
        // assertion fails.
        Assert.True(LoadingPopup.Instance.gameObject.activeSelf);
        Assert.True(RunUntil(() => !LoadingPopup.Instance.gameObject.activeSelf));

        Assert.True(File.Exists(user + "exo/exo.html"));
        Assert.True(File.Exists(user + "exo/communs/style.css"));
        // The top-level index.html is not imported: no "index" folder is made.
        Assert.False(Directory.Exists(user + "index"));
        // One record comes from each source: the page in the archive, the PDF in the nested
        // archive and the Word file in the second archive.
        Assert.Equal(new[] { "calcul.pdf", "exo.html", "lettre.docx" }, SaveManager.Instance.AllExercises.Select(e => e.ExerciseFileName).OrderBy(n => n));
        // Nothing is left behind in the cache the archives were unpacked into.
        Assert.Empty(Directory.GetFileSystemEntries(Application.temporaryCachePath));
        Assert.Equal(new[] { "Fractions", "calcul", "lettre" }, Buttons().Select(b => b.buttonText.text));
    }

    static string DropboxInfo(params string[] paths)
    {
        // Gives one "accountN" object per path, in order, each with a path and a host. Two paths
        // make account0 and account1.
        return "{\n" + string.Join(",\n", paths.Select((p, i) => "  \"account" + i + "\": {\n    \"path\": \"" + p + "\",\n    \"host\": 1\n  }")) + "\n}";
    }

    /// <summary>Runs with LocalApplicationData and ApplicationData (XDG folders under Mono) inside the test folder.</summary>
    void WithAppData(Action<string, string> body)
    {
        string local = Path.Combine(Root, "local"), roaming = Path.Combine(Root, "roaming");
        // The old values are kept so the finally block can put them back. A null restores the
        // variable's absence.
        string oldLocal = Environment.GetEnvironmentVariable("XDG_DATA_HOME"), oldRoaming = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", local);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", roaming);
        try
        {
            // If GetFolderPath does not follow these variables, the test stops here instead of
            // touching the real folders.
            Assert.Equal(local, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            Assert.Equal(roaming, Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            // The body gets the Dropbox folder under the local root and under the roaming root.
            body(Path.Combine(local, "Dropbox"), Path.Combine(roaming, "Dropbox"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldLocal);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldRoaming);
        }
    }

    [Fact]
    public void DropboxImportOpensTheDialogAtTheDropboxFolder()
    {
        // The name includes a space.
        string dropbox = Path.Combine(Root, "Dropbox Perso");
        Directory.CreateDirectory(dropbox);
        File.WriteAllText(Path.Combine(dropbox, "cours.pdf"), "%PDF");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        WithAppData((local, roaming) =>
        {
            Directory.CreateDirectory(local);
            // Only the local info file exists, and its single account points at the folder created
            // above.
            File.WriteAllText(Path.Combine(local, "info.json"), DropboxInfo(dropbox));
            // With a null folder, the dialog is answered where it opened, and lookIn records that
            // place.
            AnswerDialog(null, "cours.pdf");
            Exercises.OnImportFromDropBoxClicked();
        });
        // Only the folder's own name is compared, because that is what the dialog's folder box
        // shows.
        Assert.Equal("Dropbox Perso", lookIn);
        Assert.True(File.Exists(user + "cours.pdf"));
    }

    [Fact]
    public void DropboxPathIsTheFirstPathOfTheInfoFile()
    {
        WithAppData((local, roaming) =>
        {
            // With no info file, the result is "".
            Assert.Equal("", SectionExercises.LocateDropbox());
            Directory.CreateDirectory(roaming);
            File.WriteAllText(Path.Combine(roaming, "info.json"), DropboxInfo("/home/r/Dropbox (Perso)", "/home/r/Dropbox (Pro)"));
            // Of the two accounts, the first path is taken.
            Assert.Equal("/home/r/Dropbox (Perso)", SectionExercises.LocateDropbox());
            Directory.CreateDirectory(local);
            File.WriteAllText(Path.Combine(local, "info.json"), DropboxInfo("/home/l/Dropbox"));
            // A local info file wins over the roaming one.
            Assert.Equal("/home/l/Dropbox", SectionExercises.LocateDropbox());
            File.WriteAllText(Path.Combine(local, "info.json"), "{\"personal\": {\"host\": 1}}");
            // A local file with no path gives "No matches", even though the roaming file still has
            // one.
            Assert.Equal("No matches", SectionExercises.LocateDropbox());
        });
    }

    [Fact]
    public void DeleteOneThenSeveral()
    {
        Add("a.pdf"); Add("b.pdf"); Add("c.pdf");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        List<ExerciseButton> buttons = Buttons();

        // A button's own delete asks for confirmation with the single-exercise text.
        buttons[0].OnDeleteClicked();
        Engine.RunFrame();
        Assert.True(PopupShown("Confirm Delete"));
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISE), PopupText);
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnConfirm();
        Assert.False(File.Exists(user + "a.pdf"));
        Assert.Equal(new[] { "b", "c" }, Buttons().Select(b => b.buttonText.text));

        // buttons still holds the list from before the delete, so indexes 1 and 2 are b and c.
        buttons[1].OnToggle(true);
        buttons[2].OnToggle(true);
        Engine.RunFrame();
        // Two selections fire the Show trigger once.
        Assert.Equal(new[] { "Show" }, Exercises.animator.Triggers);
        Exercises.ShowDeletePopup();
        Engine.RunFrame();
        // With several selected, the popup uses the plural text.
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISES_MULTIPLE), PopupText);
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnConfirm();
        Assert.Empty(Buttons());
        // Emptying the selection by deleting fires Hide after Show.
        Assert.Equal(new[] { "Show", "Hide" }, Exercises.animator.Triggers);
        Assert.False(File.Exists(user + "b.pdf") || File.Exists(user + "c.pdf"));
        Assert.Empty(SaveManager.Instance.AllExercises);
        // The saved XML no longer contains an opening <Exercises> tag.
        Assert.DoesNotContain("<Exercises>", File.ReadAllText(SaveManager.Instance.XMLExercises));
        Assert.True(Exercises.noExerciseText.activeSelf);
    }

    [Fact]
    public void DeleteRules()
    {
        Add("a.pdf"); Add("b.pdf");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        List<ExerciseButton> buttons = Buttons();

        // One selected: singular text; a cancelled single delete keeps everything.
        buttons[0].OnToggle(true);
        // With one exercise selected, the delete text is the singular one.
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISE), Exercises.GetDeleteMessage());
        buttons[1].OnDeleteClicked();
        Engine.RunFrame();
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnCancel();
        // A cancelled delete leaves both buttons.
        Assert.Equal(2, Buttons().Count);

        // With two selected, a button's own delete removes that one only and keeps the selection.
        buttons[1].OnToggle(true);
        // With a and b both selected, b's own delete uses the singular text and removes only b.
        buttons[1].OnDeleteClicked();
        Engine.RunFrame();
        Assert.Equal(Message(CFMessages.CodeNameEnum.POPUP_DELETE_EXERCISE), PopupText);
        CurrentPopup.GetComponent<ConfirmDeletePopup>().OnConfirm();
        Assert.Equal(new[] { "a" }, Buttons().Select(b => b.buttonText.text));
        // a stays selected, so no Hide is fired yet.
        Assert.Equal(new[] { "Show" }, Exercises.animator.Triggers);

        buttons[0].OnToggle(false);
        Engine.RunFrame();
        // Unselecting the last selected exercise fires Hide, and its file stays.
        Assert.Equal(new[] { "Show", "Hide" }, Exercises.animator.Triggers);
        Assert.True(File.Exists(user + "a.pdf"));
    }

    Browser OpenWebExercise()
    {
        Add("page.html", Page("Moulin"));
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        Buttons()[0].button.onClick.Invoke();
        // Two frames are run so the switch to the web view has happened before the screen name is
        // checked.
        Engine.RunFrames(2);
        Assert.Equal(ContentHandler.EXERCISES_WEBVIEW, ContentHandler.Instance.CurrentScreenName);
        return Screen<Browser>();
    }

    [Fact]
    public void WebExerciseOpensWithItsButtonsBound()
    {
        Browser browser = OpenWebExercise();
        // The browser opens the page inside its own folder.
        Assert.Equal(user + "page/page.html", browser.Url);
        // Scripts are injected that bind the page's buttons by id. One of them inserts an element
        // before the close button.
        foreach (string bound in new[] { "$('#cahier_bouton_fermer').click", "$('#cahier_bouton_imprimer').click", "$('#cahier_bouton_revenir').click", "$('#cahier_bouton_reset').click", "insertBefore('#cahier_bouton_fermer')", "$('#cahier_bouton_move').click" })
            Assert.Contains(browser.Scripts, s => s.Contains(bound));

        // CallFunction stands for the page calling back into the app.
        browser.CallFunction("CallMoveToCahier");
        Assert.True(SaveManager.Instance.AllExercises.Single().IsInWorkbook);
        browser.CallFunction("CallAskedToQuitWebview");
        Engine.RunFrame();
        Assert.Equal(ContentHandler.EXERCISES_SCROLL_VIEW, ContentHandler.Instance.CurrentScreenName);
    }

    [Fact]
    public void PrintWritesPrintHtmlBesideTheExercise()
    {
        Browser browser = OpenWebExercise();
        // The text carries a newline and a backslash to show they are written unchanged.
        browser.CallFunction("CallWriteHTMLFile", "<div id=\"print\">1 + 1 = 2\n\\ 2</div>");
        string print = user + "page/print.html";
        string html = File.ReadAllText(print);
        // print.html is written beside the page and takes the page's title.
        Assert.Contains("<title>Moulin</title>", html);
        Assert.Contains("<body><div id=\"print\">1 + 1 = 2\n\\ 2</div></body>", html);
        // The written file is then handed to Application to open.
        Assert.Equal(print, Application.OpenedURLs.Last());
    }

    [Fact]
    public void PdfOpensInItsProgramThenMovesToTheWorkbook()
    {
        Add("devoir.pdf");
        // opened is the file that receives the path the external program was given, and it is read
        // back below.
        string opened = WriteRecordingDocument(user + "devoir.pdf");
        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        Buttons()[0].button.onClick.Invoke();
        // No popup shows within 95 frames, but one shows by 105: the move popup waits after the
        // document is opened.
        Engine.RunFrames(95);
        Assert.Null(CurrentPopup);
        Engine.RunFrames(10);
        Assert.True(PopupShown("External Exercise to Move"));
        Assert.True(RunUntil(() => File.Exists(opened), 5));
        Assert.Equal(user + "devoir.pdf", File.ReadAllText(opened).Trim());

        // Confirming moves the exercise to the workbook with today's date and removes its button.
        CurrentPopup.GetComponent<ExternalExerciseToWorkbook>().OnConfirm();
        ExerciseItem item = SaveManager.Instance.AllExercises.Single();
        Assert.True(item.IsInWorkbook);
        Assert.Equal(DateTime.Today, item.DateTimeCompleted.Date);
        Assert.Empty(Buttons());
    }
}
