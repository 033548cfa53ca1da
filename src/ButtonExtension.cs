using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class ButtonExtension : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler //inherit from the interfaces to catch the PointerEvents
{

    private Image buttonImg;

    /// <summary>
    /// Fallback used by ResetColors when no button image is found or Start has not run yet;
    /// RecordOriginalColors overwrites it once the image exists.
    /// </summary>
    private Color32 buttonImgOriginalColor = new Color32(0, 0, 0, 255);

    private List<Image> icons = new List<Image>();
    /// <summary>
    /// Only the first icon's color is recorded, so ResetColors gives every icon that one color even
    /// if they started out different.
    /// </summary>
    private Color32 iconOriginalColor;

    private Text text;
    private Color32 textOriginalColor = new Color32(0, 0, 0, 255);

    private Button button;

    //It's a list so we can eventually add more or delete some extension options
    private List<string> compatibleButtonTags = new List<string> { "ImageButton", "WhiteButton", "ScaleOnlyButton", "HoverButton" };

    /// <summary>
    /// Handler lists run in the order they were added. AssignEventTriggersToButton only ever adds
    /// to them, so calling it again makes each handler run twice per event.
    /// </summary>
    public List<Action> onEnterDelegates = new List<Action>();
    public List<Action> onExitDelegates = new List<Action>();
    public List<Action> onDownDelegates = new List<Action>();
    public List<Action> onUpDelegates = new List<Action>();

    /// <summary>
    /// Set after the enter handlers run and cleared after the exit handlers run, so ResetColors
    /// leaves a hovered button in its darkened state.
    /// </summary>
    private bool isMouseOver;

    void OnEnable()
    {
        // These subscriptions are paired with the unsubscriptions in OnDisable, so a disabled
        // button never receives reset events.
        ContentHandler.OnContentChanged += ResetColors;
        ContentHandler.OnRefreshScreen += ResetColors;
        PopupHandler.OnPopupClose += ResetColors;
    }

    void OnDisable()
    {
        //Delete some stuff, because if switching screen it won't be reset and then the eventdelegates will add twice more actions
        isMouseOver = false;
        // The static events would otherwise keep a reference to this component and call
        // ResetColors on it after it is disabled.
        ContentHandler.OnContentChanged -= ResetColors;
        ContentHandler.OnRefreshScreen -= ResetColors;
        PopupHandler.OnPopupClose -= ResetColors;
    }

    // Use this for initialization
    void Start()
    {
        // Contract, Expand, OriginalSize, ToggleDark and ToggleImageDark all read button without a
        // null check, so the tagged object needs a Button component.
        button = gameObject.GetComponent<Button>();
        // Includes the object's own Image. A name containing both "Icon" and "Button" counts as an
        // icon, and if several names match "Button" the last one found wins.
        Image[] images = gameObject.GetComponentsInChildren<Image>();

        foreach (Image image in images)
        {
            if (image.name.Contains("Icon"))
                icons.Add(image);

            else if (image.name.Contains("Button")) //If we want to replace it with something else like img, it's here. Just don't forget the AddListener
                buttonImg = image;
        }

        if (buttonImg == null)
            buttonImg = GetComponent<Image>();

        text = gameObject.GetComponentInChildren<Text>();

        // Only buttons with a listed tag get hover and click behavior. Any other tag records its
        // colors but reacts to no pointer event.
        if (compatibleButtonTags.Contains(gameObject.tag))
        {
            AssignEventTriggersToButton();
        }

        // This runs after the lookups above, so the recorded originals come from the images and
        // text that were actually found.
        RecordOriginalColors();
    }

    public void RecordOriginalColors()
    {
        if (buttonImg != null)
        {
            buttonImgOriginalColor = buttonImg.color;
        }

        if (icons.Count > 0)
        {
            iconOriginalColor = icons[0].color;

        }

        if (text != null)
        {
            textOriginalColor = text.color;
        }
    }

    public void AssignEventTriggersToButton()
    {
        // Enter and exit both toggle, so dark and light stay paired only if every enter is matched
        // by an exit. Two enters in a row would leave the button light.
        if (gameObject.tag == "WhiteButton")
        {
            //WhiteButton is a button that has a WHITE BACKGROUND around and the icon inside

            onDownDelegates.Add(() =>
               { Contract(); }
            );

            onUpDelegates.Add(() =>
               { OriginalSize(); }
            );

            // On exit the size is restored and the colors toggled back. Releasing the pointer
            // outside the button still returns it to scale 1.
            onExitDelegates.Add(() =>
               { OriginalSize(); }
            );

            onExitDelegates.Add(() =>
               { ToggleDark(); }
            );

            onEnterDelegates.Add(() =>
               { ToggleDark(); }
            );
        }
        else if (gameObject.tag == "ImageButton")
        {
            //ImageButton is a button that has an image with a background that's white around it

            onDownDelegates.Add(() =>
               { Contract(); }
            );

            onUpDelegates.Add(() =>
               { OriginalSize(); }
            );

            onExitDelegates.Add(() =>
               { OriginalSize(); }
            );

            onExitDelegates.Add(() =>
               { ToggleImageDark(); }
            );

            onEnterDelegates.Add(() =>
               { ToggleImageDark(); }
            );
        }
        else if (gameObject.tag == "ScaleOnlyButton")
        {
            //ScaleOnlyButton is a button that's directly filled with a WHITE background and text (for example : Folder items or Option panel items)
            onDownDelegates.Add(() =>
               { Contract(); }
            );

            onUpDelegates.Add(() =>
               { OriginalSize(); }
            );

            onExitDelegates.Add(() =>
               { OriginalSize(); }
            );

            // Hovering enlarges to 1.1 and pressing shrinks to 0.9. Releasing sets scale 1, so
            // after a click the button stays at normal size until the pointer leaves and
            // re-enters.
            onEnterDelegates.Add(() =>
               { Expand(); }
            );
        }
        else if (gameObject.tag == "HoverButton")
        {
            onExitDelegates.Add(() =>
               { ToggleDark(); }
            );

            onEnterDelegates.Add(() =>
               { ToggleDark(); }
            );
        }
    }

    /// <summary>
    /// Assign several actions to an event trigger!<para />
    /// !!!!! Ceci n'est plus utilisable
    /// Cette méthode sert à attacher un évènement.
    /// </summary>
    /// <param name="trigger"></param>
    /// <param name="type"></param>
    /// <param name="callbackFunc"></param>
    void AttachEvent(EventTrigger trigger, EventTriggerType type,
        Action<BaseEventData> callbackFunc)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = type;
        entry.callback.RemoveAllListeners();
        entry.callback.AddListener((data) => { callbackFunc(data); });

        trigger.triggers.Add(entry);
    }

    /// <summary>
    /// Attention ! Nettoie TOUT les évènements contenus dans le trigger event
    /// </summary>
	void CleanEventTrigger()
    {
        //We need to clean it otherwise we'll duplicate the component
        EventTrigger trigger = GetComponent<EventTrigger>();

        if (trigger != null)
        {
            trigger.triggers.Clear();
        }
        else
        {
            gameObject.AddComponent<EventTrigger>();
        }
    }

    /* CORE OF THE BUTTONEXTENSION EVENTS */

    //The core of the Button events that contains ALL the possibilities and intensity change and stuff like that

    public void Contract()
    {
        // A non-interactable button keeps whatever scale or color it had when it became
        // non-interactable.
        if (button.IsInteractable())
        {
            gameObject.transform.localScale = new Vector2(0.9f, 0.9f);
        }
    }

    public void Expand()
    {
        if (button.IsInteractable())
        {
            gameObject.transform.localScale = new Vector2(1.1f, 1.1f);
        }
    }

    public void OriginalSize()
    {
        if (button.IsInteractable())
        {
            gameObject.transform.localScale = new Vector2(1, 1);
        }
    }

    public void ToggleDark()
    {
        if (button.IsInteractable())
        {
            if (icons.Count > 0)
            {
                for (int i = 0; i < icons.Count; i++)
                {
                    // ToggleColor only swaps colors from the palette. Any other color passes
                    // through unchanged, so custom-colored parts ignore hover.
                    icons[i].color = CFColor.ToggleColor(icons[i].color);
                }
                
            }

            if (text != null)
            {
                text.color = CFColor.ToggleColor(text.color);
            }

            if (buttonImg != null)
            {
                buttonImg.color = CFColor.ToggleColor(buttonImg.color);
            }
        }
    }

    public void ToggleImageDark()
    {
        if (button.IsInteractable())
        {
            if (buttonImg == null)
            {
                buttonImg = GetComponent<Image>();
            }

            if (buttonImg != null)
            {
                buttonImg.color = CFColor.ToggleColor(buttonImg.color);
            }
        }
    }
    
    public void ResetColors()
    {
        // Skipping while hovered keeps the pointer-enter toggle in place. Otherwise the exit
        // toggle would later flip an already reset color to dark.
        if (isMouseOver)
        {
            return;
        }
        if (icons.Count > 0)
        {
            for (int i = 0; i < icons.Count; i++)
            {
                icons[i].color = iconOriginalColor;
            }
        }

        if (text != null)
        {
            text.color = textOriginalColor;
        }

        if (buttonImg != null)
        {
            buttonImg.color = buttonImgOriginalColor;
        }
    }

    /* MOUSE EVENTS */

    //Mouse events, hooked with the interfaces -> this is to use the delegates actions

    public void OnPointerEnter(PointerEventData eventData)
    {
        for (int i = 0; i < onEnterDelegates.Count; i++)
        {
            onEnterDelegates[i]();
        }
        // The flag is set only after the enter handlers have run, so a ResetColors fired from
        // inside one of them still resets the colors.
        isMouseOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        for (int i = 0; i < onExitDelegates.Count; i++)
        {
            onExitDelegates[i]();
        }
        isMouseOver = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        for (int i = 0; i < onDownDelegates.Count; i++)
        {
            onDownDelegates[i]();
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        for (int i = 0; i < onUpDelegates.Count; i++)
        {
            onUpDelegates[i]();
        }
    }
}
