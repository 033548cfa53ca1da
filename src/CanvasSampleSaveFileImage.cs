/*
 * Builds a 100×100 solid red PNG once in Awake and writes those bytes to the path chosen in a
 * native save dialog on each Button click. Start wires the click, so the bytes exist before any
 * click can arrive.
 */
using SFB;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CanvasSampleSaveFileImage : MonoBehaviour, IPointerDownHandler
{
    /// <summary>
    /// Holds the PNG-encoded bytes from Awake, since the texture itself is destroyed right after
    /// encoding.
    /// </summary>
    private byte[] _textureBytes;
    public string Title = string.Empty;
    public string Directory = string.Empty;
    public string FileName = string.Empty;
    public string Extension = string.Empty;

    private void Awake()
    {
        const int width = 100;
        const int height = 100;

        var texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                texture.SetPixel(x, y, Color.red);
            }
        }
        // Commits the SetPixel writes before the pixels are encoded.
        texture.Apply();
        _textureBytes = texture.EncodeToPNG();
        Destroy(texture);
    }

    public void OnPointerDown(PointerEventData eventData) {
    }

    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    public void OnClick()
    {
        var path = StandaloneFileBrowser.SaveFilePanel(Title, Directory, FileName, Extension);
        // A null or empty path from the dialog leaves the disk untouched.
        if (!string.IsNullOrEmpty(path))
        {
            File.WriteAllBytes(path, _textureBytes);
        }
    }


}
