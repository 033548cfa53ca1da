/*
 * Declares navigation through CurrentURL and GoBack, a readiness callback, and page hooks
 * addressed by jQuery selector strings that bind elements to Unity callbacks, hide them, or run
 * script code with a string-taking callback.
 */
using System;

/// <summary>
/// What WebviewManager asks of a browser (desktop or mobile).
/// </summary>
public interface IBrowser
{
    string CurrentURL { get; set; }
    void WhenReady(Action callback);
    void GoBack();
    void AttachCallbackToButtonInIndex(Action<string> unityCallback, string jQueryElement, string jsReturnArgs);
    void AttachCallbackToButton(Action unityCallback, params string[] jQueryElements);
    void InsertButtonAndAttachCallback(Action unityCallback, string jQueryElementName, string buttonText, string jQueryInsertBeforeElement);
    void HideElement(string jQueryElement);
    void ExecuteJS(Action<string> unityCallback, string jsCode);
    void MoveToCahier();
}
