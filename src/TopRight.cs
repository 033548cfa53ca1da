/*
 * Runs the top right toolbar: a logo linking to a web address, a user space showing the user's
 * name, and a logout button. While enabled it listens to ContentHandler.OnContentChanged and shows
 * or hides the three objects according to the section and content names being loaded. Logout
 * clears the session through SaveManager and loads the intro content; as an IRefresher it updates
 * the name from an authenticated pi_user.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TopRight : MonoBehaviour, IRefresher
{

   public GameObject cfLogo;
   public GameObject userSpace;
   public GameObject logout;
   private ContentHandler contentHandler;
   private Text userName;
   public Text logoutText;

   private string cfURL = "www.learning-toolkit.example";

    private void OnEnable()
    {
        // Paired with the removal in OnDisable so a disabled component stops reacting to content
        // changes.
        ContentHandler.OnContentChanged += AdjustTopRightItems;
    }

    private void OnDisable()
    {
        ContentHandler.OnContentChanged -= AdjustTopRightItems;
    }

    void Awake()
    {
        // Caches the first Text under userSpace; SetUsername relies on this having run.
        userName = userSpace.GetComponentInChildren<Text>();
    }


    // Use this for initialization
    void Start()
    {
        logoutText.GetComponent<Text>().text = CFMessages.Instance.GetMessageByCodeName(CFMessages.CodeNameEnum.BUTTON_DISCONNECT);
    }

    //this method is called in the MainMenu only.
    public void SetUsername(string displayName)
    {
        userName.text = displayName;
    }

    public void OnClickOnCFLogo()
    {
        Application.OpenURL(cfURL);
    }



    //This function called when a content has been changed
    public void AdjustTopRightItems()
    {
        // Main Menu shows only the logo unless the content is Selection Menu, which the next
        // branch turns into user space plus logout. The three Webview contents hide all three
        // objects, and a content name not listed here leaves them as they were.
        if (ContentHandler.Instance.SectionToLoad == "Main Menu" && ContentHandler.Instance.ContentToLoad != "Selection Menu")
        {
            cfLogo.SetActive(true);
            userSpace.SetActive(false);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Selection Menu"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(true);
            logout.SetActive(true);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Selection"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(true);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Scroll View"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(true);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Book View"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(true);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Manuals - Webview"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(false);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Exercises - Webview"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(false);
            logout.SetActive(false);
        }
        else if (ContentHandler.Instance.ContentToLoad.Equals("Workbook - Webview"))
        {
            cfLogo.SetActive(false);
            userSpace.SetActive(false);
            logout.SetActive(false);
        }
    }

    //this method is called in the MainMenu only.
    public void SetupDisplayedUsername()
    {
        // Shows the login, while RefreshObject shows the first name.
        userSpace.GetComponentInChildren<Text>().text = GameManager.Instance.User.Login;
    }

    public void OnLogoutClicked()
    {
        // Logs out first, then loads the intro content.
        SaveManager.Instance.Logout();
        ContentHandler.Instance.LoadContent("Intro Screen"); //load splash screen
    }

    #region IRefresher Members

    public void RefreshAll()
    {
    }

    public void RefreshObject(object userObj)
    {
        // Objects of other types are ignored, and an unauthenticated user leaves the shown name
        // unchanged.
        if (userObj is pi_user)
        {
            pi_user currentUser = (pi_user)userObj;
            if (currentUser.IsAuthenticated)
            {
                SetUsername(currentUser.FirstName);
            }
        }
    }

    public void GetServerResponse(ServerResponse msg)
    {

    }

    #endregion

}
