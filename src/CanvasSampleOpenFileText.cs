using SFB;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleOpenFileText : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Passed to the dialog, but only the first returned path is ever read, even when several are
    /// picked.
    /// </summary>
    public bool Multiselect;
    public string Title = string.Empty;
    public string FileName = string.Empty;
    public string Directory = string.Empty;
    public string Extension = string.Empty;
    public Text output;

    public void OnPointerDown(PointerEventData eventData) {
    }

    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel(Title, Directory, Extension, Multiselect);
        // An empty array leaves the output text unchanged.
        if (paths.Length > 0)
        {
            StartCoroutine(OutputRoutine(new System.Uri(paths[0]).AbsoluteUri));
        }
    }

    private IEnumerator OutputRoutine(string url)
    {
        var loader = new WWW(url);
        // Yielding the WWW suspends the coroutine until the load finishes, so the text is read
        // only after loading.
        yield return loader;
        output.text = loader.text;
        loader.Dispose();
    }

}
