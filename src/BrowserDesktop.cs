using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;
using System.IO;
using System;

/// <summary>
/// This script handles the interaction with our browser plugin, to execute code on the webpage from the Unity side, etc.
/// </summary>
public class BrowserDesktop : MonoBehaviour, IBrowser
{
    private Browser browser;
    private WebviewManager webview;

    public BrowserDesktop()
    {
    }

    public string CurrentURL
    {
        get
        {
            if (Section.CurrentSection == "Manuals")
            {
                ManualItem manualItem = ContentHandler.Instance.CurrentManualItem;
                // Manual pages are resolved against the manual's own folder using only the file
                // name of the loaded URL, so any directory part of the browser URL is dropped.
                return Path.Combine(manualItem.PathToFolder, Path.GetFileName(browser.Url));
            }
            // Every section other than Manuals reports the exercise file path, whatever the
            // browser has actually navigated to.
            return ContentHandler.Instance.CurrentExerciseItem.Filepath;
        }
        set
        {
            browser.Url = value;
        }
    }

    private void Awake()
    {
        // Awake only looks up the scene objects; Start waits for the browser to be ready before
        // handing control to the webview manager.
        browser = FindObjectOfType<Browser>();
        webview = FindObjectOfType<WebviewManager>();
    }

    private void Start()
    {
        browser.WhenReady(webview.InitOnReady);
    }

    /// <summary>
    /// Hides an element on a webpage.
    /// </summary>
    /// <param name="jQueryElement">jQuery selector</param>
    public void HideElement(string jQueryElement)
    {
        // The selector is pasted between single quotes, so a selector that contains a single quote
        // ends the string early and breaks the script.
        browser.EvalJS("$('" + jQueryElement +"').hide()", "scripted command");
    }

    /// <summary>
    /// Attaches an on click callback to a button in the webpage.
    /// </summary>
    /// <param name="unityCallback">The callback to call when the button is clicked. Has to be an event handler function.</param>
    /// <param name="jQueryElement">jQuery selector</param>
    public void AttachCallbackToButton(Action unityCallback, string jQueryElement)
    {
        // The JS function name comes from the callback's method name, so two callbacks whose
        // methods share a name register under the same JS name.
        string jsFunction = "Call" + unityCallback.Method.Name;
        browser.RegisterFunction(jsFunction, args =>
        {
            unityCallback();
        });
        // The selector is not escaped, and each call adds another click handler, so binding the
        // same element twice runs the callback twice per click.
        string jsCode = "$('" + jQueryElement + "').click(function () { " + jsFunction + " (); })";
        browser.EvalJS(@jsCode, "scripted command");
    }

    /// <summary>
    /// Attaches an on click callback to a button in the webpage.
    /// </summary>
    /// <param name="unityCallback">The callback to call when the button is clicked. Has to be an event handler function.</param>
    /// <param name="jQueryElements">jQuery selectors for you to apply the callback to multiple elements at once</param>
    public void AttachCallbackToButton(Action unityCallback, string[] jQueryElements)
    {
        string jsFunction = "Call" + unityCallback.Method.Name;
        browser.RegisterFunction(jsFunction, args =>
        {
            unityCallback();
        });
        // One registered function is shared by every selector, so an empty array registers it and
        // binds no clicks.
        for (int i = 0; i < jQueryElements.Length; i++)
        {
            string jsCode = "$('" + jQueryElements[i] + "').click(function () { " + jsFunction + " (); })";
            browser.EvalJS(jsCode, "scripted command");
        }
    }

    /// <summary>
    /// Attaches an on click callback to a button in the title page and/or computer exercises. In these cases we pass back the button text as an argument.
    /// </summary>
    /// <param name="unityCallback">The callback to call when the button is clicked. Has to be an event handler function.</param>
    /// <param name="jQueryElement">jQuery selector</param>
    /// <param name="jsReturnArgs">The arguments to return when the callback is called.</param>
    public void AttachCallbackToButtonInIndex(Action<string> unityCallback, string jQueryElement, string jsReturnArgs)
    {
        string jsFunction = "Call" + unityCallback.Method.Name;
        browser.RegisterFunction(jsFunction, args =>
        {
            // Only the first JS argument is forwarded, as text, so jsReturnArgs should produce at
            // least one argument.
            unityCallback(args[0].Value.ToString());
        });
        // jsReturnArgs is inserted as raw JavaScript between the parentheses, for example
        // "$(this).text()", and is not a quoted string.
        string jsCode = "$('" + jQueryElement + "').click(function () { " + jsFunction + "(" + jsReturnArgs + "); })";
        browser.EvalJS(@jsCode, "scripted command");
    }

    /// <summary>
    /// Inserts a button in the webpage and attaches a callback to it. This callback is triggered when the button is clicked on the webpage.
    /// </summary>
    /// <param name="unityCallback">Callback to execute when the button is pressed. Has to be an event handler function.</param>
    /// <param name="jQueryElementName">Name that the new html element should have</param>
    /// <param name="buttonText">Text that appears inside the button</param>
    /// <param name="jQueryInsertBeforeElement">The button will be added before the element specified with this jQuery selector</param>
    public void InsertButtonAndAttachCallback(Action unityCallback, string jQueryElementName, string buttonText, string jQueryInsertBeforeElement)
    {
        // The id and the button text are inserted into the HTML without escaping.
        browser.EvalJS("$(\"<div><button class='cahier_bouton_fin' id='" + jQueryElementName + "' type='button'>" 
            + buttonText + "</button></div>\").insertBefore('" + jQueryInsertBeforeElement + "'); ","scripted command")
            .Then(args =>
            {
                // The click is bound only after the insert script has finished, because the new
                // button does not exist before then.
                AttachCallbackToButton(unityCallback, "#" + jQueryElementName);
            });
    }

    /// <summary>
    /// Opens a page in the browser.
    /// </summary>
    /// <param name="url">filepath url</param>
    public void OpenPage(string url)
    {
        browser.Url = url;
    }

    /// <summary>
    /// Calls a callback when the browser is done loading the page.
    /// </summary>
    public void WhenReady(Action callback)
    {
        browser.WhenReady(callback);
    }

    /// <summary>
    /// Returns whether the browser is done loading the page or not.
    /// </summary>
    public bool IsReady()
    {
        return browser.IsReady;
    }

    /// <summary>
    /// Executes JavaScript code inside the webpage.
    /// </summary>
    /// <param name="unityCallback">Callback to execute after the JS code has been executed</param>
    /// <param name="jsCode">JavaScript code</param>
    public void ExecuteJS(Action unityCallback, string jsCode)
    {
        browser.EvalJS(jsCode, "scripted command")
            .Then(args =>
            {
                unityCallback();
            });
    }

    /// <summary>
    /// Executes JavaScript code inside the webpage.
    /// </summary>
    /// <param name="unityCallback">Callback to execute after the JS code has been executed</param>
    /// <param name="jsCode">JavaScript code</param>
    public void ExecuteJS(Action<string> unityCallback, string jsCode)
    {
        browser.EvalJS(jsCode, "scripted command")
            .Then(args =>
            {
                // The result is converted with ToString, so the callback gets the JS value as text
                // rather than as a typed value.
                unityCallback(args.Value.ToString());
            });
    }

    /// <summary>
    /// Computer exercise specific method. Moves the result file to the cahier section.
    /// </summary>
    public void MoveToCahier()
    {
        // Only the file name of the current URL is passed, along with the current manual's ID.
        SaveManager.Instance.MoveToCahier(Path.GetFileName(browser.Url), ContentHandler.Instance.CurrentManualID);
    }

    /// <summary>
    /// Returns to the last page that was opened on the browser.
    /// </summary>
    public void GoBack()
    {
        browser.GoBack();
    }
}
