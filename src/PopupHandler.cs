using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the popups from Resources "Prefabs/Popups/" under its own object.
/// </summary>
public class PopupHandler : Singleton<PopupHandler>
{
    private const string POPUPS_PATH = "Prefabs/Popups/";

    public delegate void PopupClose();
    public static event PopupClose OnPopupClose;

    private GameObject current;

    /// <summary>
    /// Instantiates the popup named name under this object and makes it the current one.
    /// </summary>
    public GameObject Display(string name)
    {
        GameObject popup = Instantiate(Resources.Load(POPUPS_PATH + name) as GameObject);
        popup.transform.SetParent(transform, false);
        current = popup;
        return popup;
    }

    /// <summary>
    /// Same as Display(name), with the message in the popup's first Text.
    /// </summary>
    public GameObject Display(string name, string message)
    {
        GameObject popup = Display(name);
        popup.GetComponentInChildren<Text>().text = message;
        return popup;
    }

    public GameObject GetCurrent()
    {
        return current;
    }

    /// <summary>
    /// Raises OnPopupClose; called by a closing popup.
    /// </summary>
    public static void NotifyPopupClosed()
    {
        if (OnPopupClose != null)
        {
            OnPopupClose();
        }
    }
}
