/*
 * Builds a picture password from three slot buttons found by name at Start. A slot's interactable
 * flag doubles as its filled state: clicking an icon copies its sprite into the first empty slot
 * and enables it, and clicking a filled slot disables it again.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputPassword : MonoBehaviour
{
    private Text username;
    private Button[] selectedPasswords = new Button[3];
    public int passwordIndex;
	
	void Start ()
    {
        SetupEmptyPassword();
    }

    public void OnPasswordIconClicked()
    {
        if (hasEmptySlot())
        {
            CopySpriteToSelected();
        }
    }

    public void OnChosenIconClicked()
    {
        for (int i = 0; i < selectedPasswords.Length; i++)
        {
            // Slots are matched by the name of the currently selected UI object, so each slot name
            // must differ.
            if (selectedPasswords[i].name == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name)
            {
                selectedPasswords[i].interactable = false;
            }
        }     
    }

    /// <summary>
    /// Besides answering, stores the first empty slot in passwordIndex, which CopySpriteToSelected
    /// then writes to; the two must run in this order.
    /// </summary>
    private bool hasEmptySlot()
    {
        for (int i = 0; i < selectedPasswords.Length; i++)
        {
            if (!selectedPasswords[i].interactable)
            {
                Debug.Log(selectedPasswords[i]);
                passwordIndex = i;
                return true;
            }

        }
        return false;
    }

    private void CopySpriteToSelected()
    {

        // Looks the clicked icon up again by name, so another object sharing that name can be
        // found instead.
        GameObject parentIcon = GameObject.Find(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
        selectedPasswords[passwordIndex].gameObject.GetComponent<Image>().sprite = parentIcon.GetComponent<Image>().sprite;
        selectedPasswords[passwordIndex].interactable = true;
    }

    private void SetupEmptyPassword()
    {
        for (int i = 0; i < selectedPasswords.Length; i++)
        {
            // The scene must contain objects named Pass1 to Pass3 carrying a Button.
            selectedPasswords[i] = GameObject.Find("Pass" + (i + 1)).GetComponent<Button>();
            selectedPasswords[i].interactable = false;
        }
    }
}
