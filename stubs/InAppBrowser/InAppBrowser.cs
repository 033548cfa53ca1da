// Stand-in for the InAppBrowser mobile plug-in (a native web view): nothing is shown; the scripts sent to the
// page are recorded, and the bridge's events are raised by the host as the page would.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class InAppBrowser
{
    public class DisplayOptions
    {
        public bool hidesTopBar;
        public bool webContentsDebuggingEnabled;
    }

    // host side: used by the tests, not by src
    public static List<string> ExecutedScripts = new List<string>();

    public static void ExecuteJS(string script)
    {
        ExecutedScripts.Add(script);
    }

    public static void OpenLocalFile(string path, DisplayOptions options)
    {
    }
}

public class InAppBrowserBridge : MonoBehaviour
{
    public UnityEvent<string> onJSCallback = new UnityEvent<string>();
    public UnityEvent<string> onBrowserFinishedLoading = new UnityEvent<string>();
    public UnityEvent<string, string> onBrowserFinishedLoadingWithError = new UnityEvent<string, string>();
}
