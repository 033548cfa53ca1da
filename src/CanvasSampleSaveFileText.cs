/*
 * Writes a fixed string to the file chosen in a native save dialog each time the attached Button
 * is clicked. A null or empty path from the dialog skips the write.
 */
using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileText : MonoBehaviour, IPointerDownHandler
{
    private string _data = "Example text created by StandaloneFileBrowser";
    public string Title = string.Empty;
    public string Directory = string.Empty;
    public string FileName = string.Empty;
    public string Extension = string.Empty;

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
        if (!string.IsNullOrEmpty(path))
        {
            // WriteAllText creates the file, or overwrites an existing one at that path.
            File.WriteAllText(path, _data);
        }
    }


}
