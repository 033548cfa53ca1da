// Test helpers: a fresh data folder and the start's scene for each test, and the server replacement.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PritaDex;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest : IDisposable
{
    protected readonly string Root;

    /// <summary>Empty data folder; config.json points Web.MainUrl at the given URL (or nowhere).</summary>
    protected SceneTest(string mainUrl = "http://127.0.0.1:9/")
    {
        Engine.Reset();
        Root = Path.Combine(Path.GetTempPath(), "pritadex-tests", Guid.NewGuid().ToString("N"));
        Application.SetDataRoot(Root);
        Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "appdata"));
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "appdata", "config.json"),
            "{\"Web\":{\"MainUrl\":\"" + mainUrl + "\",\"ProxyUrl\":\"\"}}");
        Section.CurrentSection = Section.MAIN_MENU;
        Section.PreviousSection = string.Empty;
        Program.BuildScene();
        Engine.RunFrame();
    }

    /// <summary>Also lets the old worker end its task, so no answer reaches the next test's scene.</summary>
    public virtual void Dispose()
    {
        GameManager manager = GameManager.Instance;
        var worker = manager == null ? null : (Thread)typeof(GameManager).GetField("worker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
        Engine.Reset();
        if (worker != null) worker.Join(30000);
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }

    protected static T Screen<T>() { return ContentHandler.Instance.CurrentScreen.GetComponent<T>(); }

    protected static void Load(string screen)
    {
        ContentHandler.Instance.LoadContent(screen);
        Engine.RunFrame();
    }

    protected static GameObject CurrentPopup { get { return PopupHandler.Instance.GetCurrent(); } }

    protected static string PopupText { get { return CurrentPopup.GetComponentInChildren<Text>().text; } }

    protected static bool PopupShown(string name)
    {
        GameObject popup = CurrentPopup;
        return popup != null && popup.name == name + "(Clone)";
    }

    protected static bool RunUntil(Func<bool> condition, double seconds = 20) { return Engine.RunUntil(condition, seconds); }

    /// <summary>
    /// Mono 6.8's shell execute keeps its first failure even when it finds xdg-open, so no document
    /// reaches a program here: the "document" written at path is a script that, when started, writes
    /// its own path into the file returned.
    /// </summary>
    protected string WriteRecordingDocument(string path)
    {
        string opened = Path.Combine(Root, "opened.txt");
        File.WriteAllText(path, "#!/bin/sh\necho \"$0\" > '" + opened + "'\n");
        System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        return opened;
    }
}

/// <summary>The server replacement, run in this process on a free port with its own data folder.</summary>
public sealed class ServerFixture
{
    public readonly string Url;
    public readonly string DataFolder;

    public ServerFixture()
    {
        DataFolder = Path.Combine(Path.GetTempPath(), "pritadex-server", Guid.NewGuid().ToString("N"));
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        var thread = new Thread(() => Server.Main(new[] { port.ToString(), DataFolder })) { IsBackground = true };
        thread.Start();
        for (int i = 0; i < 100 && !Listening(port); i++) Thread.Sleep(50);
    }

    static bool Listening(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; }
        catch (SocketException) { return false; }
    }

    /// <summary>Adds a manual folder (id, description file, pages) to the server's data.</summary>
    public void AddManual(int id, string title, string schoolYear, bool downloadable = true)
    {
        string folder = Path.Combine(DataFolder, "manuals", id.ToString());
        Directory.CreateDirectory(Path.Combine(folder, "communs"));
        Directory.CreateDirectory(Path.Combine(folder, "medias"));
        File.WriteAllText(Path.Combine(folder, "manual.json"),
            "{\"Title\":\"" + title + "\",\"SchoolYear\":\"" + schoolYear + "\",\"Discipline\":\"Maths\",\"AccessExpirationDate\":\"2027-07-01\",\"Downloadable\":" + (downloadable ? "true" : "false") + "}");
        File.WriteAllText(Path.Combine(folder, "index.html"), "<html><head><title>" + title + "</title></head><body><a class='be' href='ex1.html'>Ex 1</a></body></html>");
        File.WriteAllText(Path.Combine(folder, "ex1.html"), "<html><head><title>Exercice 1</title></head><body>1 + 1 = ?</body></html>");
        File.WriteAllText(Path.Combine(folder, "communs", "classe_cahier.css"), "body { }");
        File.WriteAllText(Path.Combine(folder, "medias", "image.txt"), "image");
    }
}
