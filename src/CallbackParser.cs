using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using PritaDex;

/// <summary>
/// Permet d'executer les méthodes de la classe WebviewManager
/// assignées aux boutons html grace au module CallbackJS du navigateur
/// </summary>

public class CallbackParser : MonoBehaviour
{
    WebviewManager webview;
    BrowserMobile browserMobile;
    System.Type typeWebview = typeof(WebviewManager);
    List<string> unityCallbacks = new List<string>();  // méthodes publiques de WebviewManager compatibles avec le CallbackJS

    void Start()
    {
        browserMobile = FindObjectOfType(typeof(BrowserMobile)) as BrowserMobile;
        webview = FindObjectOfType<WebviewManager>();

        // GetMethods returns public methods including inherited ones, so those names pass the
        // check too. Until Start has run the list is empty and every call is ignored.
        foreach (var m in typeWebview.GetMethods())
        {
            Debug.Log(m.Name);
            unityCallbacks.Add(m.Name);
        }
    }

    /// <summary>
    /// Execute les méthodes de callback déclarées dans browser.cs
    /// </summary>
    public void ExecuteCallbackFromJS(string message)
    {
        string[] args = message.Split(new string[] { BrowserMobile.SEPARATOR }, System.StringSplitOptions.RemoveEmptyEntries);

        // The split drops empty entries, so an empty message returns here and an empty string
        // argument never reaches the method.
        if (args.Length == 0) return;

        string method = args[0];
        string[] methodArgs = args.Skip(1).ToArray();
        string joinedArgs = string.Empty;
        foreach (var arg in methodArgs)
        {
            Debug.Log("ARGUMENT = " + arg);
            joinedArgs += arg;
        }

        if (unityCallbacks.Exists(m => m == method))
        {
            Debug.Log("Method found: WebviewManager." + method + "(). Will call with arguments: " + joinedArgs);
            // GetMethod by name needs the name to be unique on WebviewManager. The remaining parts
            // must match its parameter count, and all are passed as strings.
            typeWebview.GetMethod(method).Invoke(webview, methodArgs);
        }
    }
}
