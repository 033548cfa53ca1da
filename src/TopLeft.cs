/*
 * Drives the three top-left navigation buttons: labels come from the message table at Start, and
 * each time ContentHandler signals a content change, the name of the content being loaded decides
 * which single button among quit, home and back is shown. Back returns to the previous screen,
 * home loads the selection menu and quit opens the quit popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopLeft : MonoBehaviour
{
    

    public GameObject homeButton;
    public GameObject backButton;
    public GameObject quitButton;
    public Text homeText, backText, quitText;

    
    private void Start()
    {
        homeText.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_HOME);
        backText.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_BACK);
        quitText.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_QUIT);
    }

    #region Monobehaviour calls

    /// <summary>
    /// Subscribing on enable and unsubscribing on disable keeps the static event from calling this
    /// object while it is disabled or after it is destroyed.
    /// </summary>
    private void OnEnable()
    {
        ContentHandler.OnContentChanged += AdjustTopLeftItems;
    }

    private void OnDisable()
    {
        ContentHandler.OnContentChanged -= AdjustTopLeftItems;
    }

    #endregion Monobehaviour calls


    /// <summary>
    /// Quit shows on the intro screen and selection menu, home on the selection, scroll and book
    /// views, and back on the account screens and the three webviews; each listed name leaves
    /// exactly one button visible.
    /// </summary>
    public void AdjustTopLeftItems()
    {
        // Names are matched exactly with Equals, so a screen name not listed here leaves the
        // buttons as they were.
        if (ContentHandler.Instance.ContentToLoad.Equals("Intro Screen"))
        {
            quitButton.SetActive(true);
            homeButton.SetActive(false);
            backButton.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("New User"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Account Creation"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Login"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Ask Reset Password"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Selection Menu"))
        {
            quitButton.SetActive(true);
            homeButton.SetActive(false);
            backButton.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Selection"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(true);
            backButton.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Scroll View"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(true);
            backButton.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Book View"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(true);
            backButton.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Manuals - Webview"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Exercises - Webview"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Workbook - Webview"))
        {
            quitButton.SetActive(false);
            homeButton.SetActive(false);
            backButton.SetActive(true);
        }
    }

    public void OnBackClicked()
    {
        ContentHandler.Instance.GoToPreviousScreen();
    }
    public void OnHomeClicked()
    {
        ContentHandler.Instance.LoadContent("Selection Menu");
    }
    public void OnQuitClicked()
    {
        PopupHandler.Instance.Display("Quit");
    }
}
