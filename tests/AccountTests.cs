// Create an account, log in, reset the password, log out, server unreachable; the posts under them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Codes = ServerResponse.ErrorCodes;
using Names = CFMessages.CodeNameEnum;

/// <summary>
/// Shared helpers for the account tests. The URL passed to SceneTest is the server the app posts
/// to: the fixture's server in AccountTests and a dead address in AccountOfflineTests.
/// </summary>
public abstract class AccountTestBase : SceneTest
{
    protected AccountTestBase(string url) : base(url) { }

    protected static string Msg(Names name) { return CFMessages.Instance.GetMessageByCodeName(name); }
    protected static string Msg(Codes code) { return CFMessages.Instance.GetMessageByCodeNumber((int)code); }
    protected static pi_user User { get { return GameManager.Instance.User; } }
    protected static string NewEmail() { return Guid.NewGuid().ToString("N").Substring(0, 10) + "@example.org"; }

    /// <summary>
    /// Loads the screen, takes its T component and fills the email. The password is filled only
    /// where the form has a password field. The default "secret" is the same password Register
    /// uses, so a login built here matches an account made there.
    /// </summary>
    protected static T Form<T>(string screen, string email, string password = "secret") where T : FieldValidation
    {
        Load(screen);
        T form = Screen<T>();
        form.email.text = email;
        if (form.password != null) form.password.text = password;
        return form;
    }

    /// <summary>
    /// A complete sign-up form apart from the first name, which tests may set to a blank " " to
    /// make the form invalid.
    /// </summary>
    protected static AccountCreation SignUpForm(string email, string firstName = "Zoé")
    {
        AccountCreation form = Form<AccountCreation>(ContentHandler.ACCOUNT_CREATION, email);
        form.firstName.text = firstName;
        form.lastName.text = "Martin";
        return form;
    }

    /// <summary>
    /// Returns RunUntil's result, so callers assert on it rather than on the screen name
    /// afterwards.
    /// </summary>
    protected static bool OnScreen(string screen) { return RunUntil(() => ContentHandler.Instance.CurrentScreenName == screen); }
}

/// <summary>
/// IClassFixture gives every test in this class one ServerFixture. Accounts made by one test stay
/// on the server for the next, which is why each test uses NewEmail.
/// </summary>
public class AccountTests : AccountTestBase, IClassFixture<ServerFixture>
{
    readonly ServerFixture server;
    public AccountTests(ServerFixture server) : base(server.Url) { this.server = server; }

    /// <summary>Records the server codes every refresher is given.</summary>
    class Recorder : MonoBehaviour, IRefresher
    {
        /// <summary>
        /// Codes are appended in the order they arrive. Tests can therefore assert the exact
        /// sequence, and so that no other answer reached a refresher.
        /// </summary>
        public readonly List<int> Codes = new List<int>();
        public void RefreshAll() { }
        public void RefreshObject(object obj) { }
        public void GetServerResponse(ServerResponse msg) { Codes.Add(msg.Code); }
    }

    /// <summary>An account "Léa" made straight on the server; returns its id.</summary>
    int Register(string email)
    {
        // The registration answer carries only a code, so a login follows just to read the new
        // account's id from ReturnObject.Id. The registration result is not checked. If it failed,
        // the login answer has no ReturnObject and the indexing throws, failing the test.
        using (var web = new WebClient())
        {
            web.UploadValues(server.Url + "pinet-account.php", new NameValueCollection { { "email", email }, { "password", "secret" }, { "firstname", "Léa" }, { "lastname", "Petit" } });
            byte[] login = web.UploadValues(server.Url + "pinet-connexion.php", new NameValueCollection { { "login", email }, { "mdp", "secret" } });
            return (int)JObject.Parse(Encoding.UTF8.GetString(login))["ReturnObject"]["Id"];
        }
    }

    /// <summary>
    /// GameObject.Find gives null when nothing has this name, and GetComponent then throws. The
    /// tests expect the user's first name here.
    /// </summary>
    static string UserName { get { return GameObject.Find("User Name").GetComponent<Text>().text; } }

    [Fact]
    public void SignUpLogsIn()
    {
        string email = NewEmail();
        SignUpForm(email).OnSubmitClicked();
        Assert.True(OnScreen(ContentHandler.SELECTION_MENU));
        Assert.Equal("Zoé", UserName);
        Assert.True(User.IsAuthenticated);
        // Signing up also stores the user in SaveManager's users XML file, so the address must
        // appear in it.
        Assert.Contains(email, File.ReadAllText(SaveManager.Instance.XmlUsers));
    }

    [Fact]
    public void LogInLoadsTheUsersSave()
    {
        string email = NewEmail();
        // The save path is the persistent data path, then the id Register returned, then
        // "/local_save.xml". For id 5 that is PersistenteDataPath + "5/local_save.xml". It is
        // written before logging in so the login has a save to load.
        string save = GameManager.Instance.PersistenteDataPath + Register(email) + "/local_save.xml";
        var contents = new SaveManager.SaveContents();
        contents.manuals.Add(new ManualItem { ID = 7, Title = "Maths CM1" });
        Directory.CreateDirectory(Path.GetDirectoryName(save));
        Saver.SaveToDisk(save, contents);

        Form<AccountCreation>(ContentHandler.LOGIN_SCREEN, email).Connect();
        Assert.True(OnScreen(ContentHandler.SELECTION_MENU));
        Assert.Equal("Léa", UserName);
        Assert.Equal("Maths CM1", SaveManager.Instance.FindManualByID(7).Title);
    }

    [Fact]
    public void LogOutSavesAndClearsTheUser()
    {
        string email = NewEmail();
        Register(email);
        Form<AccountCreation>(ContentHandler.LOGIN_SCREEN, email).Connect();
        Assert.True(OnScreen(ContentHandler.SELECTION_MENU));
        // The exercises file path is read while the user is still logged in, before logout clears
        // the user.
        string save = SaveManager.Instance.XMLExercises;
        SaveManager.Instance.AllManuals.Add(new ManualItem { ID = 3, Title = "Français CE2" });

        UnityEngine.Object.FindObjectOfType<TopRight>().OnLogoutClicked();
        // One frame runs after the click before the checks. The manual added above must then be in
        // the written file while the in-memory list is empty.
        Engine.RunFrame();
        Assert.Contains("Français CE2", File.ReadAllText(save));
        Assert.Empty(SaveManager.Instance.AllManuals);
        Assert.False(User.IsAuthenticated);
        Assert.Equal(ContentHandler.INTRO_SCREEN, ContentHandler.Instance.CurrentScreenName);
    }

    // Forms left incomplete send nothing: the server's only answer is to the used email.
    [Fact]
    public void FormErrorsShowTheirMessages()
    {
        string used = NewEmail();
        Register(used);
        Recorder recorder = new GameObject("Recorder").AddComponent<Recorder>();
        // A whitespace-only first name makes the form invalid at once. The error is checked
        // without RunUntil, and the recorder stays empty because no request is sent.
        AccountCreation form = SignUpForm(NewEmail(), firstName: " ");
        form.OnSubmitClicked();
        Assert.Equal(Msg(Names.FORM_INVALID), form.requestError.text);
        form.firstName.text = "Zoé";
        form.email.text = used;
        form.OnSubmitClicked();
        Assert.True(RunUntil(() => form.requestError.text == Msg(Codes.EmailAlreadyUsed)));
        // Only one code reached the recorder. This proves the first, invalid submit posted
        // nothing.
        Assert.Equal(new[] { (int)Codes.EmailAlreadyUsed }, recorder.Codes);

        // A registered address with password "wrong" gets WrongLogin from the server, which the
        // login screen shows as the LOGIN_FAIL message.
        AccountCreation login = Form<AccountCreation>(ContentHandler.LOGIN_SCREEN, used, "wrong");
        login.Connect();
        Assert.True(RunUntil(() => login.requestError.text == Msg(Names.LOGIN_FAIL)));
        Assert.False(User.IsAuthenticated);
    }

    [Fact]
    public void ResetPasswordShowsPopupOrUnknownEmail()
    {
        string email = NewEmail();
        Register(email);
        // Setting the user's login first lets the reset screen prefill its email field, as the
        // next assert checks.
        User.Login = email;
        Load(ContentHandler.ASK_RESET_PASSWORD);
        AskPasswordReset form = Screen<AskPasswordReset>();
        Assert.Equal(email, form.email.text);
        form.OnSubmitClicked();
        Assert.True(RunUntil(() => PopupShown("Password Reset")));
        // The server answers EmailSent for a known address, yet the popup's text is the message
        // for Success.
        Assert.Equal(Msg(Codes.Success), PopupText);

        // A fresh address is unknown to the server, which answers UnknownEmail. That message shows
        // under the form instead of a popup.
        form.email.text = NewEmail();
        form.OnSubmitClicked();
        Assert.True(RunUntil(() => form.requestError.text == Msg(Codes.UnknownEmail)));
    }
}

public class AccountOfflineTests : AccountTestBase
{
    /// <summary>
    /// Loopback port 9, where the test expects nothing to answer, so every post fails with status
    /// 0.
    /// </summary>
    public AccountOfflineTests() : base("http://127.0.0.1:9/") { }

    /// <summary>
    /// Counts every "____STATUS: 0" line logged so far. The difference taken around one login gives
    /// the number of failed attempts.
    /// </summary>
    static int Attempts() { return UnityEngine.Debug.Lines.ToArray().Count(l => l == "____STATUS: 0"); }

    // A log-in that never reached the server is no wrong password.
    [Fact]
    public void UnreachableServerShowsConnectionErrorAfterRetries()
    {
        int before = Attempts();
        AccountCreation login = Form<AccountCreation>(ContentHandler.LOGIN_SCREEN, NewEmail());
        login.Connect();
        Assert.True(RunUntil(() => PopupShown("Notification Generic")));
        Assert.Equal(Msg(Names.ERROR_CONNECTING_TO_SERVER), PopupText);
        // The one login is tried exactly three times before the connection error popup shows.
        Assert.Equal(3, Attempts() - before);
        // The wrong-login message must not show even after a short extra wait, since the server
        // never answered.
        Assert.False(RunUntil(() => login.requestError.text == Msg(Names.LOGIN_FAIL), 1));
    }
}

/// <summary>The posts under the account jobs, against a socket server that gives each connection one answer.</summary>
public class PostTests
{
    /// <summary>
    /// The first line of each request, in the order the connections were accepted.
    /// </summary>
    readonly List<string> requestLines = new List<string>();
    /// <summary>
    /// Set after each answer is written, so a test can wait until the server has answered (and
    /// closed, unless the answer ends in "...").
    /// </summary>
    readonly System.Threading.AutoResetEvent answered = new System.Threading.AutoResetEvent(false);

    /// <summary>Serves one connection an answer: reads the request, writes the answer, then closes it, or
    /// for an answer ending in "..." keeps it open without a word more. Returns the server's URL.</summary>
    string Serve(params string[] answers)
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // returned URL.
        var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        new System.Threading.Thread(() =>
        {
            foreach (string answer in answers)
            {
                var client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                requestLines.Add(reader.ReadLine());
                int length = 0;
                // Header lines run up to the blank line. Content-Length's value starts after the
                // 16 characters of "Content-Length: ".
                for (string line; (line = reader.ReadLine()) != ""; )
                    if (line.StartsWith("Content-Length: ")) length = int.Parse(line.Substring(16));
                reader.Read(new char[length], 0, length);
                // The "..." marker is stripped before sending, so the third answer in
                // AnswerCutShortFailsThePost sends only "HTTP/1.1 200 OK\r\nContent-Le".
                byte[] bytes = Encoding.ASCII.GetBytes(answer.Replace("...", ""));
                client.GetStream().Write(bytes, 0, bytes.Length);
                if (!answer.EndsWith("...")) client.Close();
                answered.Set();
            }
        }) { IsBackground = true }.Start();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    /// <summary>Posts on a thread; false when it fails, null when it did not end in 15 s.</summary>
    static bool? Post(string url, out string body)
    {
        bool? result = null;
        string text = null;
        var thread = new System.Threading.Thread(() =>
        {
            bool ok = new pinet(url).HTTPPost(new Dictionary<string, string> { { "login", "zoé" } }, out int status, out Stream data, out Encoding encoding, null, "");
            // A returned stream is read to its end on the same thread, so a body that never
            // finishes also counts as a hang.
            text = data == null ? null : new StreamReader(data).ReadToEnd();
            result = ok;
        }) { IsBackground = true };
        thread.Start();
        thread.Join(15000);
        body = text;
        return result;
    }

    // The server closed the pooled socket after its answer: the next post opens a new one. A query in the
    // URL is kept, with the cache-busting value after it.
    [Fact]
    public void PostAfterTheServerClosedItsSocketConnectsAgainAndKeepsTheQuery()
    {
        const string ok = "HTTP/1.1 200 OK\r\nContent-Length: 2\r\n\r\nok";
        string url = Serve(ok, ok) + "page.php?a=1";
        Assert.True(Post(url, out string body));
        Assert.Equal("ok", body);
        // The test waits until the first answer is written and its socket closed, then gives the
        // close 200 ms to reach the client. The second post then finds its pooled socket already
        // closed.
        answered.WaitOne(5000);
        System.Threading.Thread.Sleep(200);
        Assert.True(Post(url, out body));
        Assert.Equal("ok", body);
        // Only the first request line is checked. The URL's own query "a=1" comes first, and
        // "&timecache=" is joined after it.
        Assert.StartsWith("POST /page.php?a=1&timecache=", requestLines[0]);
    }

    // An answer cut short in its body, in a chunk or in its head fails the post, and does not hang it.
    [Fact]
    public void AnswerCutShortFailsThePost()
    {
        // There are three answers, one per post. The first is 3 of 10 promised body bytes, then
        // the connection closes. The second is a chunk announced as hex "a" (10 bytes) carrying
        // only "abc", then the connection closes. The third is a head cut off mid-header with the
        // connection left open and silent.
        string url = Serve("HTTP/1.1 200 OK\r\nContent-Length: 10\r\n\r\nabc",
                           "HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\na\r\nabc",
                           "HTTP/1.1 200 OK\r\nContent-Le...");
        for (int i = 0; i < 3; i++)
            Assert.False(Post(url, out string body));
    }
}
