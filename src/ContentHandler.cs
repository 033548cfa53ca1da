using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ContentHandler : MonoBehaviour
{
	// The File Path to all Prefabs is hard-coded out of convenience
	// Note: Workbook Prefab and some others are in the main content folder
	// because their path needs to be different on some OS for file access
	private const string MAIN_CONTENT_PATH = "Prefabs/Main Screen Content/";
	/// <summary>
	/// With MAIN_CONTENT_PATH, PrefabPathBuilder gives paths such as "Prefabs/Main Screen
	/// Content/Exercises - Scroll View". With TITLES_PATH it gives paths such as
	/// "Prefabs/Titles/Workbook - Title Workbook".
	/// </summary>
	private const string TITLES_PATH       = "Prefabs/Titles/";
	private const string DASH              = " - ";

	// The list of possible screen contents
	public const string INTRO_SCREEN = "Intro Screen";

	public const string NEW_USER            = "New User";
	public const string ACCOUNT_CREATION    = "Account Creation";
	public const string LOGIN_SCREEN        = "Login";
	public const string ASK_RESET_PASSWORD  = "Ask Reset Password";

	public const string SELECTION_MENU   = "Selection Menu";
	public const string MANUAL_SELECTION = "Selection";
	public const string MANUAL_EMPTY     = "No Manual";
	public const string MANUAL_WEBVIEW   = "Manuals - Webview";

	public const string EXERCISES_SCROLL_VIEW = "Scroll View";
	public const string EXERCISES_WEBVIEW     = "Exercises - Webview";

	public const string WORKBOOK_WEBVIEW   = "Workbook - Webview";
	public const string WORKBOOK_BOOK_VIEW = "Book View";

	// This class holds infos specific to an item that can be loaded
	public class Content
	{
		/// <summary>
		/// Each section here must also have a "Title " + section key in screenTitles, because
		/// LoadContent looks up the title that way. It is also passed to CFColor to pick the
		/// background.
		/// </summary>
		public string section; // Module the prefab belongs to; Main Menu,
		                       // Manuals, Workbook, Exercises
		public GameObject node; // The prefab instance, null in awake, then defined
		                        // in start

		public Content(string aSection)
		{
			section = aSection;
		}
	}

	// Dictionary of all prefabs, so it is easy to key into
	public static Dictionary<string, Content> screenContents = new Dictionary<string, Content>
	{
		// Main Menu (Splash screen, Connection/Account, Main menu...)
		{ INTRO_SCREEN, new Content("Main Menu") },

		{ NEW_USER, new Content("Main Menu") },
		{ ACCOUNT_CREATION, new Content("Main Menu") },
		{ LOGIN_SCREEN, new Content("Main Menu") },
		{ ASK_RESET_PASSWORD, new Content("Main Menu") },

		{ SELECTION_MENU, new Content("Main Menu") },

		// Manuals (Manuals menu or the manual HTML content shown in Webview)
		{ MANUAL_SELECTION, new Content("Manuals") },
		{ MANUAL_WEBVIEW, new Content("Manuals") },
		{ MANUAL_EMPTY, new Content("Manuals") },

		// Exercises
		{ EXERCISES_WEBVIEW, new Content("Exercises") },
		{ EXERCISES_SCROLL_VIEW, new Content("Exercises") },

		// Workbook
		{ WORKBOOK_WEBVIEW, new Content("Workbook") },
		{ WORKBOOK_BOOK_VIEW, new Content("Workbook") }
	};

	// Dictionary of all titles/headers
	public static Dictionary<string, Content> screenTitles = new Dictionary<string, Content>
	{
		// To make it easier, add "Title" to the expected content to load when using the dictionary
		{ "Title Main Menu", new Content("Main Menu") },

		{ "Title Workbook", new Content("Workbook") },

		{ "Title Manuals", new Content("Manuals") },

		{ "Title Exercises", new Content("Exercises") }
	};

	// We need a static instance of ContentHandler to access it from various methods.
	private static ContentHandler instance;
	/// <summary>
	/// Assigned in Awake, so callers must not use it before Awake has run.
	/// </summary>
	public  static ContentHandler Instance { get { return instance; } }

	private GameObject mainContent; // the parent (plane) in which to load the new content
	private GameObject topMiddle; // the parent (plane) in which to load the new titles
	private Image background; // the background image to color depending on context

	private bool isMainContentEmpty;
	private string webviewUrl;

	// Properties
	private string contentToLoad;
	private GameObject currentScreen;
	private string currentScreenName;
	private string previousScreen;

	private List<string> previousScreens = new List<string> { };

	private ExerciseItem currentExercise;

	private int currManualId = -1;
	/// <summary>
	/// Reads -1 unless the manual webview is showing. Writes are ignored on any other screen.
	/// </summary>
	public int CurrentManualID
	{
		get
		{
			if (CurrentScreenName == MANUAL_WEBVIEW)
			{
				return currManualId;
			}
			return -1;
		}
		set
		{
			if (CurrentScreenName == MANUAL_WEBVIEW)
			{
				currManualId = value;
			}
		}
	}

	public ManualItem CurrentManualItem
	{
		get
		{
			if (CurrentScreenName == MANUAL_WEBVIEW)
			{
				// Always looks up currManualId, not the guarded property, so the screen check here
				// is the only guard.
				return SaveManager.Instance.FindManualByID(currManualId);
			}
			else { return null; }
		}
	}

	private System.DateTime lastBrowsingDate;

	public ExerciseItem CurrentExerciseItem
	{
		get
		{
			if (CurrentScreenName == ContentHandler.WORKBOOK_WEBVIEW || CurrentScreenName == ContentHandler.EXERCISES_WEBVIEW)
			{
				return currentExercise;
			}
			else { return null; }
		}
		set
		{
			currentExercise = value;
			// Setting an exercise also records its completion date as the workbook browsing day.
			// Setting null leaves that date unchanged.
			if (currentExercise != null)
			{
				LastBrowsingCahierDay = currentExercise.DateTimeCompleted;
			}
		}
	}




	public bool IsBrowsingManualIndex
	{
		get
		{
			if (currentScreenName == MANUAL_WEBVIEW)
			{
				// True only when the webview shows the manual's index.html. Back navigation then
				// leaves the manual instead of going to the previous web page.
				return CurrentManualItem.IndexPagePath == CurrentScreen.GetComponentInChildren<WebviewManager>().CurrentURL;
			}

			return false;
		}
	}

	public System.DateTime LastBrowsingCahierDay
	{
		get
		{
			// Outside the workbook book view this reads DateTime.MinValue, whatever was stored.
			if (CurrentScreenName == ContentHandler.WORKBOOK_BOOK_VIEW)
			{
				return lastBrowsingDate;
			}
			return System.DateTime.MinValue;
		}
		set
		{
			lastBrowsingDate = value;
		}
	}

	// Events
	public delegate void ChangeContent();
	public static event ChangeContent OnContentChanged;

	public delegate void RefreshScreen();
	public static event RefreshScreen OnRefreshScreen;

	private void OnEnable()
	{
		// History is kept only while this component is enabled, because each content change runs
		// UpdatePreviousScreens.
		OnContentChanged += UpdatePreviousScreens;
	}

	private void OnDisable()
	{
		OnContentChanged -= UpdatePreviousScreens;
	}

	// Properties
	public string WebviewUrl
	{
		get { return webviewUrl; }
		set { webviewUrl = value; }
	}

	public string ContentToLoad
	{
		get { return contentToLoad; }
		set { contentToLoad = value; }
	}

	public string SectionToLoad
	{
		// Throws KeyNotFoundException if contentToLoad is not a key of screenContents.
		get { return screenContents[contentToLoad].section; }
	}

	public GameObject CurrentScreen
	{
		get { return currentScreen; }
		set { currentScreen = value; }
	}

	public string CurrentScreenName
	{
		get { return currentScreenName; }
		set { currentScreenName = value; }
	}

	public string PreviousScreen
	{
		get { return previousScreen; }
	}

	public List<string> PreviousScreens
	{
		get { return previousScreens; }
	}

	// Banner Spacing Settings
	[Header("Banner Spacing Settings")]
	public float mainMenuTopBanner = -238f;
	public float mainMenuBotBanner = 72f;
	public float webviewTopBanner = -75f;
	public float defaultTopBanner = -140f;

	public float webviewBotBanner;
	public float defaultBotBanner;

	// Webview init saves
	public GameObject WebviewSaveLoader;

	private void Awake()
	{
		// if the singleton hasn't been initialized yet
		if (instance == null) { instance = this; }
		else if (instance != this) { Destroy(gameObject); }

		// Scene objects are found by exact name. "BG" must carry an Image, or background stays
		// unusable.
		mainContent = GameObject.Find("Main Content");
		topMiddle = GameObject.Find("Top Middle");
		background = GameObject.Find("BG").GetComponent<Image>();
	}

	/// <summary>
	/// Launch at start, enable to transition between the different screens of the game
	/// </summary>
	private void Start()
	{
		LoadContent(INTRO_SCREEN); // load the start screen
	}

	/// <summary>
	/// Performing the main loading of a prefab. The prefab to load is defined by the prefab's folder name and name (may need
	/// a change if copied to a mobile OS)
	/// </summary>
	public void LoadContent(string contentToLoad)
	{
		// The order matters. Instantiating sets Section.CurrentSection, and the title, the colour
		// and the section sync below all read it. DisplayMainContent comes last because it updates
		// the screen names and fires OnContentChanged, which pushes the screen being left onto the
		// history.
		ClearMainContent();

		CurrentScreen = InstatiateMainContent(contentToLoad);

		ResizeMainContent(contentToLoad);

		ClearTitle();

		GameObject newTitle = InstantiateTitle(Section.CurrentSection);

		DisplayTitle(newTitle);

		ColorBackground();

		// Copies the current section into PreviousSection only after the title and colour for the
		// new section are in place.
		if (Section.IsSectionChanged())
		{
			Section.PreviousSection = Section.CurrentSection;
		}

		DisplayMainContent(CurrentScreen);

		// currentScreenName was just updated by DisplayMainContent, so this tests the screen that
		// was just loaded.
		if (currentScreenName == SELECTION_MENU)
		{
			GameObject webView = GameObject.Instantiate(WebviewSaveLoader);
			WebviewLocalStorageInit webviewLS = webView.GetComponent<WebviewLocalStorageInit>();
			webviewLS.InitAndDestroy();
		}
	}

	/// <summary>
	/// Performing the main loading of a prefab. The prefab to load is defined by the prefab's folder name and name (may need
	/// a change if copied to a mobile OS) Bypasses the webview url issue
	/// </summary>
	public void LoadContent(string contentToLoad, string pWebviewUrl)
	{
		// Unlike the other overload, this one neither instantiates a title nor syncs
		// Section.PreviousSection. Old titles are only hidden.
		ClearMainContent();

		CurrentScreen = InstatiateMainContent(contentToLoad);

		ResizeMainContent(contentToLoad);

		ClearTitle();
		DisplayMainContent(CurrentScreen);

		ColorBackground();

		// A null url loads the screen without opening any page. The stored webviewUrl is left as
		// it was.
		if (pWebviewUrl != null)
		{
			webviewUrl = pWebviewUrl;
			// Only prefabs whose key contains "Webview" carry a WebviewManager. Any other key just
			// logs.
			if (contentToLoad.Contains("Webview"))
			{
				var webviewManager = CurrentScreen.GetComponentInChildren<WebviewManager>();
				Debug.Log("Content handler - webview open page");

				webviewManager.OpenPage(webviewUrl);
			}
			else { Debug.Log("Invalid Webview prefab path."); }
		}
	}

	/// <summary>
	/// Creates a new main content object based off of the screenContents
	/// prefab dictionary
	/// this method will set the static current section based off of the
	/// screenContents object being instantiated
	/// </summary>
	/// <param name="pContentToLoad">
	/// the screenContents key for the object being loaded
	/// </param>
	/// <returns>
	/// the Content.Node game object
	/// </returns>
	private GameObject InstatiateMainContent(string pContentToLoad)
	{
		contentToLoad = pContentToLoad;
		// An unknown key skips the loop and then throws KeyNotFoundException, leaving the section
		// unchanged.
		foreach (string screenContentkey in screenContents.Keys)
		{
			if (contentToLoad.Equals(screenContentkey))
			{
				UpdateSection(contentToLoad);
				if (screenContents[contentToLoad].node == null || screenContents[contentToLoad].node.transform.parent == mainContent.transform)
				{
					// The prefab is loaded from Resources on the first visit, and again when the
					// cached node is still under the main content, which ClearMainContent has just
					// scheduled for destruction at the end of the frame. Later visits return the
					// cached node.
					screenContents[contentToLoad].node = Instantiate(Resources.Load(PrefabPathBuilder(MAIN_CONTENT_PATH,
					                                                                                   screenContents[contentToLoad].section,
					                                                                                   contentToLoad)) as GameObject);
				}
				return screenContents[contentToLoad].node;
			}
		}
		return screenContents[contentToLoad].node;
	}

	private void UpdateSection(string contentToLoad)
	{
		Section.CurrentSection = screenContents[contentToLoad].section;
	}

	/// <summary>
	/// Instantiates the title gameObect from the screenTitle prefab
	/// Note! this expect you passed in just the Title name and concatenates
	/// Title on the front of your title string
	/// this is to make the method call easier to read.
	/// if you dont want this change just remove the last section of code in the
	/// method
	/// </summary>
	/// <param name="title">the title of the gameobject from the gameobject section</param>
	/// <returns>gameObject</returns>
	private GameObject InstantiateTitle(string title)
	{
		// "Workbook" becomes the key "Title Workbook". A section without a matching entry throws
		// KeyNotFoundException.
		title = "Title " + title;
		if (screenTitles[title].node == null)
		{
			screenTitles[title].node = Instantiate(Resources.Load(PrefabPathBuilder(TITLES_PATH, screenTitles[title].section, title)) as GameObject);
		}
		else
		{
			// ClearTitle deactivated every title, so a reused title must be reactivated here.
			screenTitles[title].node.SetActive(true);
		}
		return screenTitles[title].node;
	}

	/// <summary>
	/// Displays the main content by setting its parent and updating the fields of Content Handler 
	/// After a new scene is loaded
	/// </summary>
	/// <param name="content">the gameObject to load</param>
	private void DisplayMainContent(GameObject content)
	{
		if (content != null)
		{
			// previousScreen becomes the screen being left, and OnContentChanged then appends it
			// to the history.
			previousScreen = currentScreenName;
			currentScreenName = contentToLoad;

			content.transform.SetParent(mainContent.transform, false);

			isMainContentEmpty = false;

			if (OnContentChanged != null)
			{
				OnContentChanged();
			}
		}
	}

	/// <summary>
	/// Loads the Title in the predefined parent Transform
	/// </summary>
	/// <param name="title">the gameObject of the title to load</param>
	private void DisplayTitle(GameObject title)
	{
		if (title != null)
		{
			title.transform.SetParent(topMiddle.transform, false);
		}
	}

	/// <summary>
	/// This method will wipe the screen names from the previous screens
	/// and then add them back to be a part of the history. This is used 
	/// when hitting the back button to get to a previous screen. 
	/// This way each call to the previous screen is always the most recent
	/// and the screens navigated always show back in the same order.
	/// </summary>
	private void UpdatePreviousScreens()
	{
		// Moves an already listed screen to the end instead of duplicating it. With history [A, B]
		// and previous screen A, the result is [B, A].
		if (previousScreen != null)
		{
			// Check if the list of previous screens contains the previous screen's name
			if (previousScreens.Contains(previousScreen))
			{
				previousScreens.Remove(previousScreen); // Remove the duplicated screen's name
			}
			previousScreens.Add(previousScreen); // Add the new previous screen's name
		}
	}

	/// <summary>
	/// Safely go back to the previous screen
	/// 
	/// NOTE!!!: calls "ClearMainContent()", so it doesn't preserve old
	///          content.
	/// </summary>
	public void GoToPreviousScreen()
	{
		// Inside manual pages, Back navigates the webview. It leaves the manual only from its
		// index page.
		if (CurrentScreenName == MANUAL_WEBVIEW && !IsBrowsingManualIndex)
		{
			// Get WebviewManager component
			WebviewManager webview = CurrentScreen.GetComponentInChildren <WebviewManager>();
			// Go back to previous webpage
			webview.GoBack();
		}
		else if (previousScreens.Count > 0)
		{
			// Set CurrentScreen to the previous screen, using its name
			// gets last screen previously visted
			LoadContent(previousScreens[(previousScreens.Count - 1)]);

			// Remove the previous screen from the list of previous screens to update the history
			if (previousScreens.Count >= 2)
			{
				previousScreens.RemoveRange(previousScreens.Count - 2, 2);
			}
			else { previousScreens.RemoveAt(previousScreens.Count - 1); }
		}
	}

	/// <summary>
	/// try call it this way, subscribers should be subscribed to it when
	/// then also need refreshing so they can then subscribe please dont do
	/// this unless you are already in a method that is subscribed or 
	/// subscribing a method
	/// </summary>
	public void RefreshCurrentScreen()
	{
		if (OnRefreshScreen != null)
		{
			OnRefreshScreen ();
		}
	}

	/// <summary>
	/// used to build title and content prefab paths
	/// </summary>
	/// <param name="pathPrefix"> one of the constants at the top of the
	/// ContentHandler script</param>
	/// <param name="section">the current owning folder of the prefab</param>
	/// <param name="module">the name of the gameobject you are trying to
	/// load.
	/// this name must be the same as the game object and follow the
	/// Section - module syntax. \n
	/// Exceptional parameters that do not fit this schema will be checked: \n
	/// -Webview</param>
	/// <returns>String return file path</returns>
	private string PrefabPathBuilder(string pathPrefix, string section, string module)
	{
		// Keys ending in " Webview" are used as the file name. "Exercises - Webview" gives
		// "Prefabs/Main Screen Content/Exercises - Webview" and the section is not prepended
		// again.
		if (module.EndsWith(" Webview"))
		{
			return pathPrefix + module;
		}
		else
		{
			return pathPrefix + section + DASH + module;
		}
	}

	/// <summary>
	/// Override of the rescale to fit the size and color of the main content according to the screen
	/// </summary>
	/// <param name="screen">The name of the screen (main menu, manuals...)</param>
	public void ResizeMainContent(string screen)
	{
		float top;
		float bottom;

		// This check comes first, so a Main Menu screen gets the main menu banners even if its
		// name contains "Webview".
		if (screenContents[screen].section == "Main Menu")
		{
			top = mainMenuTopBanner;
			bottom = mainMenuBotBanner;
		}
		else if (screen.Contains("Webview"))
		{
			top = webviewTopBanner;
			bottom = webviewBotBanner;
		}
		else
		{
			top = defaultTopBanner;
			bottom = defaultBotBanner;
		}

		ResizeMainContent (top, bottom);
	}

	/// <summary>
	/// Changes the size of the content in the screen depending on the content. The game's content takes place between
	/// the banner (orange) at its top (which holds the title), and the menu heart at its bottom. The banner's size is
	/// slightly different on each screen, so the content is resized to fit within these elements.
	/// </summary>
	/// <param name="top">The top coordinate of the content</param>
	/// <param name="bottom">The bottom coordinate of the content</param>
	public void ResizeMainContent(float top, float bottom)
	{
		RectTransform rectTransform = mainContent.GetComponent<RectTransform>();

		// offsetMin.y is the distance from the bottom edge, and offsetMax.y from the top edge. A
		// negative top such as -140 lowers the top below the banner. The horizontal offsets are
		// kept.
		rectTransform.offsetMin = new Vector2(rectTransform.offsetMin.x, bottom);
		rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, top);
	}

	// Destroy every child of the main content, unless it is already empty
	public void ClearMainContent()
	{
		// The flag makes repeated calls cheap. Unity's Destroy takes effect at the end of the
		// frame, so the children still exist until then.
		if (!isMainContentEmpty)
		{
			foreach (Transform child in mainContent.transform)
			{
				Destroy(child.gameObject);
			}

			isMainContentEmpty = true;
		}
	}

	/// <summary>
	/// From within the ContentHandler parent object, iterate over all the children transform objects
	/// that need to be deactivated each time a new scene is loaded. Useful if you want to save the state
	/// of a particular screen, which we do for the top banner
	/// </summary>
	private void ClearTitle()
	{
		foreach (Transform child in topMiddle.transform)
		{
			child.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Changes the screen's background color. Colors are in CFColor.cs.
	/// </summary>
	private void ColorBackground()
	{
		Color32 lightColor = CFColor.GetColor(Section.CurrentSection);
		Color32 darkColor = CFColor.GetDarkColor(Section.CurrentSection);

		// Webview screens get the dark section colour at a third of its alpha. Other screens get
		// the light colour.
		if (contentToLoad.Contains("Webview"))
		{
			background.color = CFColor.GetAThirdOfAlpha(darkColor);
		}
		else
		{
			background.color = lightColor;
		}
	}
}
