/*
 * Bridges Unity and an in-app web view on mobile: C# builds JavaScript strings and runs them in
 * the page to show, hide or inject buttons and to patch storage, reload and console. The page
 * answers by calling window.__cfCsSendToUnity__, and those messages come back through the bridge's
 * onJSCallback event. OnMessageFromJS reads a one-character type code from each message and routes
 * the payload to the console logger, the MobileSaver, the reload handler or the CallbackParser.
 * Awake (or Init) must run before any message arrives, since routing depends on the bridge, saver
 * and parser it looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class BrowserMobile : MonoBehaviour, IBrowser
{
    public const string SEND_TO_UNITY = "window.__cfCsSendToUnity__";

    /// <summary>
    /// Each type code must stay exactly one character long, because OnMessageFromJS uses
    /// CODE_LOG.Length as the width of the code field for every type.
    /// </summary>
    public const string CODE_LOG = "0";
    public const string CODE_SAVER = "1";
    public const string CODE_ONRELOAD = "2";
    public const string CODE_CALLBACK = "3";
    /// <summary>
    /// Joins a callback's method name to its arguments inside one message; CallbackParser and
    /// MobileSaver split on it with RemoveEmptyEntries, so an empty argument disappears rather than
    /// arriving as "".
    /// </summary>
    public const string SEPARATOR = "##6m5a4n5z6aflea5br##";

    private const string CODE_SUFFIX = "_cfdata";
    private const string CODE_PREFFIX = "_";

    private InAppBrowserBridge m_bridge;
    private MobileSaver m_saver;
    private CallbackParser m_parser;

    public string url = "/PritaDex/Manuals/index.html";

    public string CurrentURL
    {
        get
        {
            return "get.CurrentURL - Not Implemented";
        }
        set
        {
            Debug.Log("set.CurrentURL - Not Implemented");
        }
    }

    #region BASE_MONO_CALLBACKS

    void Awake()
    {
        // The saver must sit on this same GameObject, while the bridge and parser can be anywhere
        // in the scene.
        m_bridge = FindObjectOfType<InAppBrowserBridge>();
        m_saver = GetComponent<MobileSaver>();
        m_parser = FindObjectOfType<CallbackParser>();
        m_bridge.onBrowserFinishedLoadingWithError.AddListener(OnBrowserFinishedLoadingWithError);
        m_bridge.onBrowserFinishedLoading.AddListener(OnBrowserFinishedLoading);
        m_bridge.onJSCallback.AddListener(OnMessageFromJS);
    }

    void Start ()
	{
    }
	
    /// <summary>
    /// Init du mobile browser et du bridge seulement si le wrapper n'a pas été init auparavant.
    /// </summary>
    public void Init()
    {
        m_bridge = FindObjectOfType<InAppBrowserBridge>();
        m_saver = GetComponent<MobileSaver>();
        // Adds the same listeners as Awake, so calling Init after Awake runs each handler twice
        // per event; it also leaves m_parser unset.
        m_bridge.onBrowserFinishedLoadingWithError.AddListener(OnBrowserFinishedLoadingWithError);
        m_bridge.onBrowserFinishedLoading.AddListener(OnBrowserFinishedLoading);
        m_bridge.onJSCallback.AddListener(OnMessageFromJS);
    }

	#endregion

    #region IMPLEMENTATIONS

    public void HideElement(string jQueryElement)
    {
        InAppBrowser.ExecuteJS("$('#" + jQueryElement + "').hide()");
    }

    public void AttachCallbackToButton(Action unityCallback, string jQueryElement)
    {
        // Only the delegate's method name crosses into JS, not its target. CallbackParser then
        // invokes a public WebviewManager method with that name, so a callback from any other
        // class is never run.
        InAppBrowser.ExecuteJS("$('#" + jQueryElement + "').click(function () { window.__cfCsSendToUnity__(" + CODE_CALLBACK + ", '" + unityCallback.Method.Name + "') })");
    }

    public void AttachCallbackToButton(Action unityCallback, string[] jQueryElements)
    {
        for (int i = 0; i < jQueryElements.Length; i++)
        {
            InAppBrowser.ExecuteJS("$('#" + jQueryElements[i] + "').click(function () { window.__cfCsSendToUnity__(" + CODE_CALLBACK + ", '" + unityCallback.Method.Name + "') })");
        }
    }
    
    public void AttachCallbackToButtonInIndex(Action<string> unityCallback, string jQueryElement, string jsReturnArgs)
    {
        // Ici, string.Empty peut devenir 'item' par exemple pour récupérer le parametre 'item' dans le href de la page index au  moment du chargmeent.
        InAppBrowser.ExecuteJS("$('#" + jQueryElement + "').click(function () { window.__cfCsSendToUnity__(" + CODE_CALLBACK + ", '" + unityCallback.Method.Name + SEPARATOR + "' + "+ jsReturnArgs+"); });");
    }

    public void InsertButtonAndAttachCallback(Action unityCallback, string jQueryElementName, string buttonText, string jQueryInsertBeforeElement)
    {
        InAppBrowser.ExecuteJS("$(\"<div><button class='cahier_bouton_fin' id='"       + jQueryElementName + 
                                             "' type='button'>"                        + buttonText +
                                             "</button></div>\").insertBefore('"       + jQueryInsertBeforeElement + 
                               "'); ");

        // The attach call must follow the insert script, since jQuery binds click only to elements
        // that already exist when it runs.
        AttachCallbackToButton(unityCallback, jQueryElementName);
    }
    
    /// <summary>
    /// Ouvre le CahierFantastique demandé. 
    /// </summary>
    public void OpenPage(string path)
    {
        InAppBrowser.DisplayOptions options = new InAppBrowser.DisplayOptions();
        options.hidesTopBar = true;
        options.webContentsDebuggingEnabled = true;
        // Escapes spaces and other characters invalid in a URI; for example "my page.html" becomes
        // "my%20page.html".
        path = Uri.EscapeUriString(path);
        InAppBrowser.OpenLocalFile(path, options);
    }

    public void WhenReady(Action callback)
    {
        Debug.Log("WhenReady - Currently not implemented.");
    }

    public void ExecuteJS(Action unityCallback, string jsCode)
    {
        InAppBrowser.ExecuteJS(jsCode);
        // Sent as a second script after jsCode, so the Unity callback is queued only once the code
        // itself has been submitted.
        InAppBrowser.ExecuteJS("window.__cfCsSendToUnity__(" + CODE_CALLBACK + ", '" + unityCallback.Method.Name + "');");
    }

    public void ExecuteJS(Action<string> unityCallback, string jsCode)
    {
        // jsCode must be an expression: its value is concatenated after the method name and
        // SEPARATOR and reaches the callback as its single string argument.
        InAppBrowser.ExecuteJS("window.__cfCsSendToUnity__(" + CODE_CALLBACK + ", '"+ unityCallback.Method.Name + SEPARATOR + "' + "+ jsCode + ");");
    }

    public void MoveToCahier()
    {
        Debug.Log("MoveToCahier - Currently not implemented.");
    }
    
    public void GoBack()
    {
        Debug.Log("GoBack - Currently not implemented.");
    }
    
    private void OnBrowserFinishedLoading(string e) 
    {
	}

    private void OnBrowserFinishedLoadingWithError(string s, string e)
    {
        Debug.Log("### OnBrowserFinishedLoadingWithError: " + s);
        Debug.Log("### OnBrowserFinishedLoadingWithError: " + e);
    }
    
    #endregion
    
    private void Init(ref string code)
    {
        // Order matters: the localStorage shim must exist before the saver replays saved items
        // through window.localStorage.setItem, and the reload override uses __cfCsSendToUnity__,
        // which must be defined by then.
        CreateBridgeToUnity(ref code);

        // If localStorage does not exist, we use sessionStorage instead.
        // We don't want to serialize sessionStorage because on browser closed we
        // loose the datas.
        CreateLocalStorage(ref code);
        m_saver.Init(ref code);
        OverrideReload(ref code);
    }

    private void trace(object s)
    {
        Debug.Log("> > >\n" + s + "\n> > >");
    }

    private string OverrideReload( ref string code)
    {
        // On reload, we copy current locastorage into itself to force savin.
        code += "function __cfSaveStorage__ () { var keyCount = localStorage.length; for (i = 0; i < keyCount; ++i) { var key = localStorage.key(i); var content = localStorage.getItem(key); localStorage.setItem(key, content); } }";

        // Override the base reload, we warn unity before.
        code += "var __reload__ = window.location.reload.bind(window.location);";
        // Keeps the bound native reload in __reload__, then saves storage and notifies Unity with
        // CODE_ONRELOAD and the current href before reloading.
        code += "window.location.reload = function () {" +
                "   __cfSaveStorage__();" +
                "   window.__cfCsSendToUnity__(" + CODE_ONRELOAD + ",  window.location.href+''  );" +
                    "      __reload__();" +
                    "      };";

        return code;
    }

    private void CreateBridgeToUnity(ref string code)
    {
    }

    void CreateLocalStorage(ref string code)
    {
        // Exposes sessionStorage under the localStorage name only when localStorage is missing, so
        // the page code can use one name either way.
        code += "if (!window.localStorage) { console.info('LOCALSTORAGE MISSING'); Object.defineProperty(window, 'localStorage', { enumerable : true, configurable : true, get : function() { return window.sessionStorage; } });}";
    }

    /// <summary>
    /// Execute JS code
    /// </summary>
    public static void ExecuteJS(ref string script)
    {
        InAppBrowser.ExecuteJS(script);
        // Clears the caller's buffer, so the same string can be reused to gather the next batch of
        // script.
        script = string.Empty;
    }

    void ForcedRemoveLoading(ref string code)
    {
        code += "if (window.document.getElementById('loading') !== null) { window.document.getElementById('loading').style.display = 'none'; } ";
    }

    void OverrideWebConsole( ref string code)
    {
        // Sur les platformes en cours, on override les fonctions de log pour avoir les output dans la console JS
        // mais on renvoi le texte loggé dans Unity sytème.
        // Permet en cas de problème de ne pas debugger directement en JS (qui est quand même pas évident) mais en Unity.
        code += "window.__cfCsLog__ = function (code, args) {" +
                "     window.__cfCsSendToUnity__("+CODE_LOG+",  '_cflog'+code+'_' + JSON.stringify(arguments)   );" +
                "    };";
        // The original console methods are kept bound first, so the replacements below can still
        // print in the JS console after forwarding to Unity.
        code += "window.__cfLog__ = console.log.bind(console);";
        code += "window.__cfInfo__ = console.info.bind(console);";
        code += "window.__cfWarn__ = console.warn.bind(console);";
        code += "window.__cfError__ = console.error.bind(console);";

        // Level numbers 0 to 3 become the digit in the "_cflogN_" header that ConsoleLogFromJS
        // switches on.
        code += "console.log   = function () {" +
                "    window.__cfCsLog__(0, arguments);" +
                "    window.__cfLog__(arguments);" +
                "      };";
        code += "console.info  = function () {" +
                "    window.__cfCsLog__(1, arguments);" +
                "    window.__cfInfo__(arguments);" +
                "     };";
        code += "console.warn  = function () {" +
                "    window.__cfCsLog__(2, arguments);" +
                "    window.__cfWarn__(arguments);" +
                "     };";
        code += "console.error = function () {" +
                "    window.__cfCsLog__(3, arguments);" +
                "    window.__cfError__(arguments);" +
                "    };";
    }

    string DecodeUrl(string url)
    {
        string n;
        // Unescapes until the string stops changing, which undoes nested encoding; "%2541" becomes
        // "%41", then "A", then stays "A".
        while ((n = Uri.UnescapeDataString(url)) != url)
            url = n;

        return n;
    }

    void OnMessageFromJS(string jsMessage)
    {
        // Encrypted message after header are as how follow "_cfdata0_(encrypted string)"
        string encryptedMessage = jsMessage.Substring(CODE_SUFFIX.Length + CODE_PREFFIX.Length + CODE_LOG.Length, jsMessage.Length - (CODE_SUFFIX.Length + CODE_PREFFIX.Length + CODE_LOG.Length));
        string code             = jsMessage.Substring(0, CODE_SUFFIX.Length); // Start
        string preffix          = jsMessage.Substring(CODE_SUFFIX.Length + 1, CODE_PREFFIX.Length);
        string typeCode = jsMessage.Substring(CODE_SUFFIX.Length, CODE_LOG.Length);

        switch (typeCode)
        {
            case CODE_LOG:
                ConsoleLogFromJS(encryptedMessage);
                break;
            case CODE_SAVER:
                m_saver.OnCallbackJS(encryptedMessage);
                break;
            case CODE_ONRELOAD:
                OnReload(encryptedMessage);
                break;
            case CODE_CALLBACK:
                m_parser.ExecuteCallbackFromJS(encryptedMessage);
                break;
            default:
                // Unknown type codes are treated as log output; ConsoleLogFromJS then falls back
                // to printing the whole payload as a native message.
                ConsoleLogFromJS(encryptedMessage);
                break;
        }
    }

    void OnReload(string href)
    {
    }

    void ConsoleLogFromJS(string jsMessage)
    {
        string callbackPreffix = "### JS CONSOLE: ";
        // Assumes an eight-character "_cflogN_" header; a payload shorter than eight characters
        // throws here before the switch runs.
        string content = jsMessage.Substring(8, jsMessage.Length - 8); // enleve le "_cflog#_"

        switch (jsMessage.Substring(0, 8))
        {
            case "_cflog0_":
                trace(callbackPreffix + content);
                break;
            case "_cflog1_":
                trace(callbackPreffix + "Info: " + content);
                break;
            case "_cflog2_":
                // Warnings and errors use Unity's own log levels so they stand out in the console,
                // while levels 0 and 1 both go through trace.
                Debug.LogWarning("> > >\n" + callbackPreffix + content + "\n> > >");
                break;
            case "_cflog3_":
                Debug.LogError("> > >\n" + callbackPreffix + content + "\n> > >");
                break;
            default:
                trace(callbackPreffix + "(Native message) " + jsMessage);
                break;
        }
    }
}
