// The components on GameObjects of the stand-in engine, in the start's scene.
using System;
using System.Collections.Generic;
using Bitmap = System.Drawing.Bitmap;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Boxit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZenFulcrum.EmbeddedBrowser;
using Forms = System.Windows.Forms;

/// <summary>
/// Each test builds its GameObjects by hand, sets the components' fields, activates the objects and
/// runs frames of the engine before checking.
/// </summary>
public class ComponentTests : SceneTest
{
    /// <summary>
    /// The separator the browser messages put between a method name and its argument, as in
    /// "GetClickedItem" + SEP + href.
    /// </summary>
    const string SEP = BrowserMobile.SEPARATOR;

    /// <summary>A GameObject with the given components: under parent, or inactive at the root until wired.</summary>
    static GameObject Obj(string name, GameObject parent, params Type[] components)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        else go.SetActive(false);
        foreach (Type t in components) go.AddComponent(t);
        return go;
    }

    /// <summary>
    /// With no parent the object is inactive, as in Obj.
    /// </summary>
    static T Add<T>(string name, GameObject parent = null) where T : Component { return Obj(name, parent, typeof(T)).GetComponent<T>(); }

    /// <summary>
    /// The other component types are added before T, so T's object already holds them. The object
    /// is inactive and named after T.
    /// </summary>
    static T On<T>(params Type[] others) where T : Component
    {
        GameObject go = Obj(typeof(T).Name, null, others.Concat(new[] { typeof(T) }).ToArray());
        return go.GetComponent<T>();
    }

    // ---- mobile browser ----
    Browser pageOfWebview;
    InAppBrowserBridge bridge;

    BrowserMobile MobileBrowser()
    {
        // ExecutedScripts is cleared first so the asserts see only scripts this test caused.
        InAppBrowser.ExecutedScripts.Clear();
        GameObject webview = Obj("Webview", null, typeof(Browser), typeof(WebviewManager));
        pageOfWebview = webview.GetComponent<Browser>();
        bridge = Add<InAppBrowserBridge>("Bridge");
        GameObject mobile = Obj("Mobile", null, typeof(MobileSaver), typeof(BrowserMobile), typeof(CallbackParser));
        // The three objects are activated only after all exist, then one frame runs before the
        // browser is returned.
        webview.SetActive(true); bridge.gameObject.SetActive(true); mobile.SetActive(true);
        Engine.RunFrame();
        return mobile.GetComponent<BrowserMobile>();
    }

    [Fact]
    public void MobileBrowserSendsScriptsAndRoutesMessages()
    {
        BrowserMobile browser = MobileBrowser();
        browser.HideElement("oups");
        Assert.Equal("$('#oups').hide()", InAppBrowser.ExecutedScripts.Last());
        WebviewManager page = pageOfWebview.GetComponent<WebviewManager>();
        InAppBrowser.ExecutedScripts.Clear();
        // Both the string and the array overloads must give the same click binding. Each binding
        // sends channel 3 with the callback's method name.
        browser.AttachCallbackToButton(page.ClickedNext, "cright");
        browser.AttachCallbackToButton(page.ClickedBack, new[] { "cleft" });
        // Index callbacks join the method name, SEP and the result of the given JavaScript
        // expression, which is evaluated in the page when the event fires.
        browser.AttachCallbackToButtonInIndex(page.GetClickedItem, "be", "$(this).attr('href')");
        browser.ExecuteJS(page.SetTotalPages, "$('.pagefin').css('display')");
        Assert.Equal(new[] { "$('#cright').click(function () { window.__cfCsSendToUnity__(3, 'ClickedNext') })",
            "$('#cleft').click(function () { window.__cfCsSendToUnity__(3, 'ClickedBack') })",
            "$('#be').click(function () { window.__cfCsSendToUnity__(3, 'GetClickedItem" + SEP + "' + $(this).attr('href')); });",
            "window.__cfCsSendToUnity__(3, 'SetTotalPages" + SEP + "' + $('.pagefin').css('display'));" }, InAppBrowser.ExecutedScripts);

        // A message on channel 0 with the "_cflog0_" prefix is written to the log behind "### JS
        // CONSOLE: ".
        bridge.onJSCallback.Invoke("_cfdata0__cflog0_hello");
        Assert.Contains(UnityEngine.Debug.Lines, l => l.Contains("### JS CONSOLE: hello"));

        // Channel 3 messages name a WebviewManager method. "OpenPage" with a file URL sets the
        // Browser's Url.
        bridge.onJSCallback.Invoke("_cfdata3_OpenPage" + SEP + "file:///tmp/page.html");
        Assert.Equal("file:///tmp/page.html", pageOfWebview.Url);
    }

    static MobileSaver NewSaver()
    {
        var saver = On<MobileSaver>();
        saver.gameObject.SetActive(true);
        return saver;
    }

    /// <summary>
    /// Picks the argument text of each localStorage.setItem call in the code, sorted so the order
    /// of generation does not matter. For example, `window.localStorage.setItem("a","2"); ` gives
    /// `"a","2"`.
    /// </summary>
    static IEnumerable<string> StoredItems(string code)
    {
        return Regex.Matches(code, @"window\.localStorage\.setItem\((.*?)\); ").Cast<Match>().Select(m => m.Groups[1].Value).OrderBy(v => v);
    }

    [Fact]
    public void MobileSaverKeepsItemsInItsFileAndSetsThemIntoThePage()
    {
        MobileBrowser();
        // These are channel 1 storage messages. "a" is set twice, so only its last value "2" is
        // kept. "b" holds a double quote, which must come back escaped. "c" is set and then
        // removed, so it is absent.
        foreach (string msg in new[] { "setItem|a|1", "setItem|a|2", "setItem|b|x\"y", "setItem|c", "removeItem|c" })
            bridge.onJSCallback.Invoke("_cfdata1_" + msg.Replace("|", SEP));
        string code = "";
        // Init fills the code only from what the earlier saver wrote to its file, so this checks
        // persistence and not memory.
        NewSaver().Init(ref code); // a new saver reads the file
        Assert.Equal(new[] { "\"a\",\"2\"", "\"b\",\"x\\\"y\"" }, StoredItems(code));

        bridge.onJSCallback.Invoke("_cfdata1_clear");
        code = "";
        NewSaver().Init(ref code);
        Assert.Empty(StoredItems(code));
    }

    // ---- Dropbox ----
    DropBoxConnector2 Dropbox()
    {
        // Builds a local folder holding a/b/f.txt and an empty top.txt for the BoxitClient to
        // serve. CurrentPath and CurrentData are static, so they are reset here to drop what an
        // earlier test left.
        string box = Path.Combine(Root, "dropbox");
        Directory.CreateDirectory(Path.Combine(box, "a", "b"));
        File.WriteAllText(Path.Combine(box, "a", "b", "f.txt"), "data");
        File.WriteAllText(Path.Combine(box, "top.txt"), "");
        var dbx = On<DropBoxConnector2>(typeof(BoxitClient));
        dbx.BoxitClient = dbx.GetComponent<BoxitClient>();
        dbx.BoxitClient.LocalFolder = box;
        dbx.gameObject.SetActive(true);
        DropBoxConnector2.CurrentPath = string.Empty;
        DropBoxConnector2.CurrentData = null;
        dbx.OnImportFileClicked();
        // The import click links the client and fetches the root listing. This takes frames, hence
        // three run before returning.
        Engine.RunFrames(3);
        return dbx;
    }

    [Fact]
    public void DropboxLinksListsBrowsesAndUnlinks()
    {
        DropBoxConnector2 dbx = Dropbox();
        Assert.True(dbx.BoxitClient.IsLinked && Application.runInBackground);
        // The root lists only its direct entries, with a leading slash. f.txt inside /a/b is not
        // listed.
        Assert.Equal(new[] { "/a", "/top.txt" }, DropBoxConnector2.CurrentData.Contents.Select(m => m.Path));
        dbx.ForwardDropboxPath("/a/b");
        dbx.OnImportFileClicked();
        Engine.RunFrames(2);
        Assert.Equal("/a/b/f.txt", DropBoxConnector2.CurrentData.Contents.Single().Path);

        dbx.Unconnect();
        Assert.False(dbx.BoxitClient.IsLinked);
        // After Unconnect, SwitchDB links again once two frames have run.
        dbx.SwitchDB();
        Engine.RunFrames(2);
        Assert.True(dbx.BoxitClient.IsLinked);
    }

    [Fact]
    public void DropboxWaitsGiveDataOrError()
    {
        DropBoxConnector2 dbx = Dropbox();
        // One-element arrays serve as slots the coroutines write their results into.
        var data = new MetaData[1]; var error = new string[1];
        dbx.StartCoroutine(dbx.WaitGetData("/a", data, error));
        Engine.RunFrames(3);
        Assert.Equal(new[] { "/a/b" }, data[0].Contents.Select(m => m.Path));
        dbx.StartCoroutine(dbx.WaitGetData("/nope", data, error));
        Engine.RunFrames(3);
        // A missing path leaves no data and a non-empty error.
        Assert.Null(data[0]);
        Assert.NotEqual("", error[0]);

        string local = Path.Combine(Root, "down", "f.txt");
        dbx.StartCoroutine(dbx.WaitDLData("/a/b/f.txt", local, error));
        Engine.RunFrames(3);
        // The test never creates the "down" folder, so a successful download must create it. An
        // empty error means success.
        Assert.Equal("", error[0]);
        Assert.Equal("data", File.ReadAllText(local));
        dbx.StartCoroutine(dbx.WaitDLData("/nope.txt", local, error));
        Engine.RunFrames(3);
        Assert.NotEqual("", error[0]);
    }

    /// <summary>
    /// "/a/b" loses "/b". "a" has no slash, so nothing is left.
    /// </summary>
    [Theory]
    [InlineData("/a/b", "/a")]
    [InlineData("a", "")]
    public void DropboxBackDropsTheLastSegment(string path, string back)
    {
        // The object stays inactive. Only the static CurrentPath is used.
        var dbx = On<DropBoxConnector2>();
        dbx.ForwardDropboxPath(path);
        dbx.BackDropboxPath();
        Assert.Equal(back, DropBoxConnector2.CurrentPath);
    }

    // ---- file browser samples (real Windows Forms dialogs) ----
    static IEnumerable<Forms.Control> Controls(Forms.Control c)
    {
        // Every descendant control, each followed by its own descendants (depth first).
        return c.Controls.Cast<Forms.Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
    }

    /// <summary>Clicks the sample's button and answers its dialog with path (null: Cancel); gives up after 5 s.</summary>
    static void ClickWithDialog(GameObject sample, string path)
    {
        int ticks = 0;
        // A Windows Forms timer ticks on this thread's message loop. The modal dialog pumps that
        // loop while onClick.Invoke below blocks, so the ticks can drive the dialog. 50 ticks of
        // 100 ms give the 5 s limit.
        var timer = new Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            List<Forms.Form> forms = Forms.Application.OpenForms.Cast<Forms.Form>().ToList();
            if (forms.Count == 0) return;
            if (++ticks > 50) { forms.Last().Close(); return; } // e.g. a message box: fail instead of hanging
            // The dialog is filled and clicked only on the first tick that finds a form. Later
            // ticks just count toward closing a stuck form.
            if (ticks > 1) return;
            List<Forms.Control> all = Controls(forms[0]).ToList();
            if (path != null)
                all.OfType<Forms.ComboBox>().First(c => c.GetType() == typeof(Forms.ComboBox) && c.DropDownStyle == Forms.ComboBoxStyle.DropDown).Text = path;
            string[] names = path == null ? new[] { "Cancel" } : new[] { "Open", "Save" };
            Forms.Button button = all.OfType<Forms.Button>().First(b => names.Contains(b.Text));
            // BeginInvoke runs the click after this tick handler returns, rather than from inside
            // it.
            forms[0].BeginInvoke((Action)button.PerformClick);
        };
        timer.Start();
        sample.GetComponent<Button>().onClick.Invoke();
        // onClick.Invoke has returned, so the dialog is closed and the timer is no longer needed.
        timer.Dispose();
    }

    [Fact]
    public void FileBrowserSamplesOpenAndSaveThroughTheDialogs()
    {
        var open = On<CanvasSampleOpenFileText>();
        open.output = Add<Text>("Output");
        var saveText = On<CanvasSampleSaveFileText>();
        var saveImage = On<CanvasSampleSaveFileImage>();
        // All three samples open their dialogs in the test's Root folder, so the saved files land
        // there.
        open.Directory = saveText.Directory = saveImage.Directory = Root; // the dialogs open there
        foreach (Component c in new Component[] { open, saveText, saveImage }) c.gameObject.SetActive(true);
        Engine.RunFrame();

        string textPath = Path.Combine(Root, "saved.txt"), imagePath = Path.Combine(Root, "red.png");
        ClickWithDialog(saveText.gameObject, textPath);
        Assert.Equal("Example text created by StandaloneFileBrowser", File.ReadAllText(textPath));
        ClickWithDialog(open.gameObject, textPath);
        Assert.Equal("Example text created by StandaloneFileBrowser", open.output.text);

        ClickWithDialog(saveImage.gameObject, imagePath);
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, File.ReadAllBytes(imagePath).Take(8));
        using (var png = new Bitmap(imagePath))
        {
            Assert.Equal(new System.Drawing.Size(100, 100), png.Size);
            // The saved image must be 100 by 100 pixels, with opaque red at the pixel checked.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), png.GetPixel(42, 7));
        }

        ClickWithDialog(saveText.gameObject, null);
        ClickWithDialog(open.gameObject, null);
        // Cancelling writes nothing: only saved.txt and red.png are in Root, and the opened text
        // is unchanged.
        Assert.Equal(2, Directory.GetFiles(Root).Length);
        Assert.Equal("Example text created by StandaloneFileBrowser", open.output.text);
    }

    // ---- calendar ----
    [Fact]
    public void CalendarShowsTodaysMonthAndMovesBetweenMonths()
    {
        var calendar = On<Calendar>();
        // 42 labels, six rows of seven days.
        calendar.dayLabels = Enumerable.Range(0, 42).Select(i => Add<Text>("Day" + i, calendar.gameObject)).ToArray();
        calendar.headerLabel = Add<Text>("Header", calendar.gameObject);
        calendar.dateLabel = Add<Text>("Date", calendar.gameObject);
        calendar.gameObject.SetActive(true);
        Engine.RunFrame();
        // The first day of the current month, from which each shown month is derived.
        DateTime today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        Action<DateTime> shows = month =>
        {
            // DayOfWeek counts from Sunday as 0. Take a month starting on a Wednesday (3) with 30
            // days: labels 3 to 32 show "1" to "30", and the others are null.
            int first = (int)month.DayOfWeek, count = DateTime.DaysInMonth(month.Year, month.Month);
            Assert.Equal(Enumerable.Range(0, 42).Select(i => i >= first && i < first + count ? (i - first + 1).ToString() : null), calendar.dayLabels.Select(l => l.text));
            Assert.Equal(month.ToString("MMMM") + " " + month.Year, calendar.headerLabel.text);
        };

        shows(today);
        calendar.nextMonth();
        shows(today.AddMonths(1));
        calendar.previousMonth();
        // Going back twice from next month lands one month before the current one.
        calendar.previousMonth();
        shows(today.AddMonths(-1));
        // The clicked day and the shown month and year make the date label, e.g. "24 " + month
        // name + " " + year.
        calendar.CalendarItemClicked("24", new Vector3());
        Assert.Equal("24 " + today.AddMonths(-1).ToString("MMMM") + " " + today.AddMonths(-1).Year, calendar.dateLabel.text);
    }

    // ---- password icons ----
    [Fact]
    public void PasswordIconsFillTheFirstEmptySlotAndChosenOnesEmptyIt()
    {
        var events = On<EventSystem>();
        // Three password slots, each a Button with an Image whose sprite shows the chosen icon.
        Button[] slots = Enumerable.Range(1, 3).Select(i => Obj("Pass" + i, null, typeof(Button), typeof(Image)).GetComponent<Button>()).ToArray();
        Image[] icons = new[] { "Sun", "Moon", "Star", "Tree" }.Select(n => Add<Image>(n)).ToArray();
        foreach (Image icon in icons) icon.sprite = new Sprite { name = icon.name };
        var input = On<InputPassword>();
        foreach (Component c in slots.Concat<Component>(icons).Concat(new Component[] { events, input })) c.gameObject.SetActive(true);
        Engine.RunFrame();
        // The handlers act on whatever the EventSystem has selected, so each click is preceded by
        // selecting its object.
        Action<Component> pick = c => events.SetSelectedGameObject(c.gameObject);
        // An interactable slot shows its sprite's name, and an empty slot shows "-".
        Func<string> state = () => string.Join(",", slots.Select(s => s.interactable ? s.GetComponent<Image>().sprite.name : "-"));

        Assert.Equal("-,-,-", state());
        pick(icons[0]); input.OnPasswordIconClicked();
        pick(icons[1]); input.OnPasswordIconClicked();
        Assert.Equal("Sun,Moon,-", state());
        // Choosing a filled slot empties it. The next picked icon (Star) goes into that first
        // empty slot, ahead of slot 3.
        pick(slots[0]); input.OnChosenIconClicked();
        Assert.Equal("-,Moon,-", state());
        pick(icons[2]); input.OnPasswordIconClicked();
        pick(icons[3]); input.OnPasswordIconClicked();
        pick(icons[0]); input.OnPasswordIconClicked(); // all full: nothing changes
        Assert.Equal("Star,Moon,Tree", state());
    }

    // ---- button extension and section colouring ----
    static ButtonExtension TaggedButton(string tag, out Image image, out Text text)
    {
        // Button and Image are added before ButtonExtension. The image starts blue and the label
        // white, so the tests can tell the normal and dark colours apart.
        var ext = On<ButtonExtension>(typeof(Button), typeof(Image));
        ext.gameObject.tag = tag;
        image = ext.GetComponent<Image>();
        image.color = CFColor.cfColors[CFColor.BLUE];
        text = Add<Text>("Label", ext.gameObject);
        text.color = CFColor.cfColors[CFColor.WHITE];
        ext.gameObject.SetActive(true);
        Engine.RunFrame();
        return ext;
    }

    [Fact]
    public void WhiteButtonDarkensOnHoverAndContractsOnPress()
    {
        Image image; Text text;
        ButtonExtension button = TaggedButton("WhiteButton", out image, out text);
        button.OnPointerEnter(null);
        Assert.Equal(CFColor.cfDarkColors[CFColor.BLUE], image.color);
        Assert.Equal(CFColor.cfDarkColors[CFColor.WHITE], text.color);
        button.OnPointerDown(null);
        // Pressing scales the button to 0.9, and releasing it restores 1.
        Assert.Equal(0.9f, button.transform.localScale.x);
        button.OnPointerUp(null);
        Assert.Equal(1f, button.transform.localScale.x);
        button.OnPointerExit(null);
        Assert.Equal(CFColor.cfColors[CFColor.BLUE], image.color);
    }

    [Fact]
    public void ButtonColoursResetOnContentChangeAndPopupCloseUnlessHovered()
    {
        Image image; Text text;
        ButtonExtension button = TaggedButton("WhiteButton", out image, out text);
        button.OnPointerEnter(null);
        // A popup closing while the pointer is over the button must not reset its colours.
        PopupHandler.NotifyPopupClosed();
        Load(ContentHandler.ACCOUNT_CREATION);
        Assert.Equal(CFColor.cfDarkColors[CFColor.BLUE], image.color); // hovered: kept
        button.OnPointerExit(null);
        // ToggleDark darkens the button while it is not hovered, and loading another screen resets
        // it to the normal colours.
        button.ToggleDark();
        Load(ContentHandler.LOGIN_SCREEN);
        Assert.Equal(CFColor.cfColors[CFColor.BLUE], image.color);
        button.ToggleDark();
        PopupHandler.NotifyPopupClosed();
        // After ToggleDark, a popup closing restores the label's normal white too.
        Assert.Equal(CFColor.cfColors[CFColor.WHITE], text.color);

        ButtonExtension scaleOnly = TaggedButton("ScaleOnlyButton", out image, out text);
        // A ScaleOnlyButton grows to 1.1 on hover but keeps its colours.
        scaleOnly.OnPointerEnter(null);
        Assert.Equal(1.1f, scaleOnly.transform.localScale.x);
        Assert.Equal(CFColor.cfColors[CFColor.BLUE], image.color);
        scaleOnly.GetComponent<Button>().interactable = false;
        // With the Button not interactable, a press leaves the scale at 1.1.
        scaleOnly.OnPointerDown(null);
        Assert.Equal(1.1f, scaleOnly.transform.localScale.x);
    }

    [Fact]
    public void SectionBasedColoringUsesTheSectionColours()
    {
        // The current section must be set before the component starts. The asserts below expect
        // the green colours for the exercises section.
        Section.CurrentSection = Section.EXERCISES;
        var coloring = On<SectionBasedColoring>();
        Func<string, Text> text = n => Add<Text>(n, coloring.gameObject);
        coloring.title = text("Title");
        coloring.texts = new[] { text("Text") };
        coloring.halfAlphaTexts = new[] { text("Half") };
        coloring.buttonImages = new[] { Add<Image>("Image", coloring.gameObject) };
        coloring.texts[0].fontSize = 50;
        coloring.keepOrigSize = true;
        coloring.gameObject.SetActive(true);
        Engine.RunFrame();

        Color dark = CFColor.cfDarkColors[CFColor.GREEN];
        Assert.Equal(dark, coloring.title.color);
        Assert.Equal(dark, coloring.texts[0].color);
        // The half-alpha text gets alpha 127 of 255.
        Assert.Equal(new Color32(65, 91, 17, 127), (Color32)coloring.halfAlphaTexts[0].color);
        Assert.Equal(CFColor.cfColors[CFColor.GREEN], coloring.buttonImages[0].color);
        // keepOrigSize keeps the 50 set on the text. The title is set to 34 and the half-alpha
        // text to 20.
        Assert.Equal(new[] { 34, 50, 20 }, new[] { coloring.title, coloring.texts[0], coloring.halfAlphaTexts[0] }.Select(t => t.fontSize));
    }
}
