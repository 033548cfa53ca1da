// Start, navigation, quit.
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PritaDex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NavigationTests : SceneTest
{
    static ContentHandler Content { get { return ContentHandler.Instance; } }
    static TopLeft Left { get { return Object.FindObjectOfType<TopLeft>(); } }
    static Color32 Background { get { return GameObject.Find("BG").GetComponent<Image>().color; } }
    /// <summary>
    /// Section titles are found in ContentHandler.screenTitles under "Title " plus the section
    /// name.
    /// </summary>
    static GameObject Title(string section) { return ContentHandler.screenTitles["Title " + section].node; }

    /// <summary>Top bar items shown, as 0/1: quit, home, back | logo, user space, logout.</summary>
    static string Bar()
    {
        TopRight right = Object.FindObjectOfType<TopRight>();
        GameObject[] items = { Left.quitButton, Left.homeButton, Left.backButton, right.cfLogo, right.userSpace, right.logout };
        // One character per item, in the array's order. "100100", for example, means only the quit
        // button and the logo are shown.
        return string.Concat(items.Select(i => i.activeSelf ? "1" : "0"));
    }

    /// <summary>
    /// The handler runs first and then a frame, so a screen change has taken effect before the
    /// asserts.
    /// </summary>
    static void Click(System.Action click) { click(); Engine.RunFrame(); }

    [Fact]
    public void StartShowsIntroScreen()
    {
        Assert.Equal(ContentHandler.INTRO_SCREEN, Content.CurrentScreenName);
        Assert.True(Title(Section.MAIN_MENU).activeInHierarchy);
        Assert.Equal("Top Middle", Title(Section.MAIN_MENU).transform.parent.name);
        Assert.Equal(new Color32(24, 107, 187, 255), Background);
        Assert.Equal("100100", Bar());
        Assert.Equal("Quitter", Left.quitText.text);
        // This URL is the default that SceneTest writes into config.json.
        Assert.Equal("http://127.0.0.1:9/", GameManager.Instance.Config.Web.MainUrl);
    }

    [Fact]
    public void BackFollowsHistoryAndHomeLandsOnSelectionMenu()
    {
        Load(ContentHandler.NEW_USER);
        Load(ContentHandler.LOGIN_SCREEN);
        Load(ContentHandler.SELECTION_MENU);
        Click(Left.OnBackClicked);
        Assert.Equal(ContentHandler.LOGIN_SCREEN, Content.CurrentScreenName);
        Click(Left.OnBackClicked);
        Assert.Equal(ContentHandler.NEW_USER, Content.CurrentScreenName);
        // Two backs have popped login and selection, leaving only the intro screen in the history.
        Assert.Equal(new[] { ContentHandler.INTRO_SCREEN }, Content.PreviousScreens);
        // Only one screen stays under Main Content, so the screens left behind were removed.
        Assert.Equal(1, GameObject.Find("Main Content").transform.childCount);

        Load(ContentHandler.EXERCISES_SCROLL_VIEW);
        // Home leads to the selection menu from any screen and resets the background and title to
        // the main menu's.
        Click(Left.OnHomeClicked);
        Assert.Equal(ContentHandler.SELECTION_MENU, Content.CurrentScreenName);
        Assert.Equal(new Color32(24, 107, 187, 255), Background);
        Assert.True(Title(Section.MAIN_MENU).activeSelf);
        Assert.False(Title(Section.EXERCISES).activeSelf);
    }

    [Fact]
    public void BackWithNoHistoryAndReloadingTheShownScreenKeepAScreen()
    {
        // Back right after start has no history to pop. Reloading the screen already shown must
        // still leave a current screen.
        Click(Left.OnBackClicked);
        Load(ContentHandler.INTRO_SCREEN);
        Assert.Equal(ContentHandler.INTRO_SCREEN, Content.CurrentScreenName);
        Assert.True(Content.CurrentScreen != null);
    }

    // Webview screens: the section's dark colour at a third of its alpha.
    [Theory]
    [InlineData(ContentHandler.LOGIN_SCREEN, "001100", 24, 107, 187, 255)]
    [InlineData(ContentHandler.SELECTION_MENU, "100011", 24, 107, 187, 255)]
    [InlineData(ContentHandler.EXERCISES_SCROLL_VIEW, "010010", 130, 182, 35, 255)]
    [InlineData(ContentHandler.WORKBOOK_WEBVIEW, "001000", 128, 81, 1, 85)]
    public void TopBarAndBackgroundFollowTheScreen(string screen, string bar, byte r, byte g, byte b, byte a)
    {
        Load(screen);
        Assert.Equal(bar, Bar());
        Assert.Equal(new Color32(r, g, b, a), Background);
    }

    [Fact]
    public void QuitAsksThenEndsTheProgram()
    {
        int closed = 0;
        PopupHandler.PopupClose onClose = () => closed++;
        // The handler is removed in finally because the event is static and would otherwise
        // outlive the test.
        PopupHandler.OnPopupClose += onClose;
        try
        {
            Left.OnQuitClicked();
            Assert.True(PopupShown("Quit"));
            // Popups are parented under the PopupHandler.
            Assert.Same(PopupHandler.Instance.transform, CurrentPopup.transform.parent);
            Click(CurrentPopup.GetComponent<PopupBehaviour>().OnCancel);
            Assert.True(CurrentPopup == null);
            Assert.Equal(1, closed);
            Assert.False(Application.IsQuitRequested);

            // confirmed after one second of the engine's time, which must last a second of the start's
            Left.StartCoroutine(ConfirmQuitAfterOneSecond());
            Stopwatch clock = Stopwatch.StartNew();
            Thread start = new Thread(() => Program.Run());
            start.Start();
            // Program.Run drives the engine until quit is requested. The 10-second Join fails the
            // test instead of hanging if quit never comes.
            Assert.True(start.Join(10000));
            Assert.True(Application.IsQuitRequested);
            // Between 0.8 and 3 seconds shows that the one-second wait is measured in real time.
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.8, 3);
        }
        finally { PopupHandler.OnPopupClose -= onClose; }
    }

    static IEnumerator ConfirmQuitAfterOneSecond()
    {
        yield return new WaitForSeconds(1);
        // The quit popup was closed earlier, so it is opened again here and then confirmed.
        Left.OnQuitClicked();
        CurrentPopup.GetComponent<PopupBehaviour>().OnConfirm();
    }
}
