/*
 * Owns the desktop browser component and binds the exercise page buttons, addressed by the
 * selector constants, to C# handlers through the IBrowser wrapper. Awake adds the browser, a local
 * saver and an external launcher to this object. InitOnReady wires the exercise directly, or in
 * the manuals section wires the index once it is being browsed; a clicked item there is wired as a
 * web exercise or launched externally. Workbook exercises track pages through currentPage and
 * totalPages and show a teacher comment for each page. Quitting reloads the section view and
 * reruns InitOnReady, and GoBack clears the guard before the next ready callback.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;

public class WebviewManager : MonoBehaviour
{
	IBrowser m_browser;
	public const string JS_BUTTON_MOVE_DISPLAY_TEXT = "Je range dans mon cahier";
	public const string JS_BUTTON_MOVE_NAME = "cahier_bouton_move";
	public const string JS_BUTTON_PRINT = "#cahier_bouton_imprimer";
	public const string JS_BUTTON_ERASE_ANSWERS = "#cahier_bouton_reset";
	public const string JS_BUTTON_RESET = "#cahier_bouton_revenir";
	public const string JS_BUTTON_QUIT = "#cahier_bouton_fermer";
	public const string JS_BUTTON_EXERCISE = ".be";
	public const string JS_BUTTON_OUPS = "#oups";
	public const string JS_BUTTON_BACK = "#cleft";
	public const string JS_BUTTON_NEXT = "#cright";
	public const string JS_BUTTON_NEXT_ARROW = "#fleche";
	public IBrowser ActiveBrowser {
		get { return m_browser; }
	}
	ExternalProcessLauncher externalProcess;
	string exerciseUrl;
	/// <summary>
	/// Guards InitOnReady so the wiring runs once per page until GoBack or a quit clears it.
	/// </summary>
	bool hasBeenInitialized;
	PritaDex.DesktopSaver desktopSaver;
	private int totalPages = 100000;
	private int currentPage = -1;
	private string js_documentTitle = "document.title";
	private string js_getPrintText = "document.getElementById('print').outerHTML";
	private string js_clickedHref = "$(this).attr('href')";
	/// <summary>
	/// Reads the display value of the .pagefin end marker; "block" marks the last page.
	/// </summary>
	private string js_isLastPage = "$('.pagefin').css('display')";

	public CommentBox commentBox;

	public int CurrentPage {
		get { return currentPage; }
	}
	public string CurrentURL {
		// Turns backslashes into slashes, so C:\ex\p.html becomes C:/ex/p.html.
		get { return m_browser.CurrentURL.Replace("\\", "/"); }
	}



	void Awake ()
	{
		m_browser = gameObject.AddComponent<BrowserDesktop>();
		desktopSaver = gameObject.AddComponent<PritaDex.DesktopSaver>();
		externalProcess = gameObject.AddComponent<ExternalProcessLauncher>();
		GetClassMethodNames(typeof(WebviewManager));

	}

	public void OpenPage (string url)
	{
		m_browser.CurrentURL = url;
	}
	public void RemoveItemFromLocalSave (string key)
	{
		desktopSaver.RemoveItem (key);
	}
	public void MoveAnswersFromManualToCahier ()
	{
		Debug.Log ("MoveAnswersFromManualToCahier");
		desktopSaver.CopyFromTempSave ();
	}
	public void WhenReady (Action callback)
	{
		m_browser.WhenReady (callback);
	}
	public void GoBack ()
	{
		m_browser.GoBack ();
		// The flag is cleared before the ready callback is queued, so InitOnReady wires the
		// previous page again.
		hasBeenInitialized = false;
		m_browser.WhenReady (InitOnReady);
	}
	public void InitOnReady ()
	{
		Debug.Log ("Called InitOnReady");
		if (!hasBeenInitialized) {
			if (Section.CurrentSection == "Exercises" || Section.CurrentSection == "Workbook") {
				AttachCallbacksToExercise ();
			} else if (Section.CurrentSection == "Manuals") {
				StartCoroutine (WaitForIndexAndAttach ());

			}
		}
		// Set even when no section matched, so later calls do nothing until the flag is cleared.
		hasBeenInitialized = true;

	}

	IEnumerator WaitForIndexAndAttach ()
	{
		// WaitUntil checks once per frame until the manual index is being browsed. The HTML
		// storage is then cleared and the .be buttons are wired, each reporting its href.
		yield return new WaitUntil (() => ContentHandler.Instance.IsBrowsingManualIndex == true);

		desktopSaver.ClearHTMLStorage ();
		m_browser.AttachCallbackToButtonInIndex (GetClickedItem, JS_BUTTON_EXERCISE, js_clickedHref);
	}

	public void GetClickedItem (string exerciseFilename)
	{
		Debug.Log ("Get clicked item");
		// Example: LocalUserPath "U/", manual ID "m1" and "ex3.html" give "U/m1/ex3.html".
		// LocalUserPath is concatenated as it is, so it must end with its own separator.
		exerciseUrl = SaveManager.Instance.LocalUserPath + ContentHandler.Instance.CurrentManualID + "/" + exerciseFilename;
		if (CFExtension.IsWebPath (exerciseFilename)) {
			AttachCallbacksToExercise ();
		} else {
			externalProcess.LaunchExternal (exerciseUrl);
		}
	}
	public void AttachCallbacksToExercise ()
	{
		// Reset and erase rerun this method, so each one restarts page counting from -1.
		currentPage = -1;
		m_browser.AttachCallbackToButton (AskedToQuitWebview, JS_BUTTON_QUIT);
		m_browser.AttachCallbackToButtonInIndex (WriteHTMLFile, JS_BUTTON_PRINT, js_getPrintText);
		m_browser.AttachCallbackToButton (AttachCallbacksToExercise, JS_BUTTON_RESET, JS_BUTTON_ERASE_ANSWERS);
		if (Section.CurrentSection != "Workbook") {
			m_browser.InsertButtonAndAttachCallback (MoveToCahier, JS_BUTTON_MOVE_NAME, JS_BUTTON_MOVE_DISPLAY_TEXT, JS_BUTTON_QUIT);
		} else if (Section.CurrentSection == "Workbook") {

			m_browser.AttachCallbackToButton (ClickedNext, JS_BUTTON_NEXT, JS_BUTTON_NEXT_ARROW);

			m_browser.AttachCallbackToButton (ClickedBack, JS_BUTTON_BACK);

			m_browser.HideElement (JS_BUTTON_ERASE_ANSWERS);
			HideOupsButton ();
			// Moves the page from -1 to 0, so ShowComment targets the first page.
			currentPage++;
			ShowComment ();

		}
	}

	public void AskedToQuitWebview ()
	{
		Debug.Log ("AskedToQuitWebview");
		// Without a current screen nothing happens, and the flag stays set.
		if (ContentHandler.Instance.CurrentScreen != null) {
			if (Section.CurrentSection == "Exercises") {
				ContentHandler.Instance.ClearMainContent ();
				ContentHandler.Instance.LoadContent ("Scroll View");
			} else if (Section.CurrentSection == "Workbook") {
				ContentHandler.Instance.ClearMainContent ();
				ContentHandler.Instance.LoadContent ("Book View");
			}
			hasBeenInitialized = false;
			InitOnReady ();
		}
	}

	public void WriteHTMLFile (string rawHtml)
	{
		string htmlTitlePath = m_browser.CurrentURL;
		Debug.Log ("CurrentURL = " + htmlTitlePath);
		// The title goes into the title element of the print page.
		string exerciseTitle = IOOperations.GetHtmlTitle (htmlTitlePath, null);
		Debug.Log ("exTitle = " + exerciseTitle);

		// Keeps the script result whole.
		string printHtmlContent = rawHtml;
		// The stylesheet links are relative, so they resolve against the folder that print.html is
		// written to.
		printHtmlContent = "<html><head><link rel='stylesheet' type='text/css' href='communs/classe_cahier.css' /><link rel='stylesheet' type='text/css' href='communs/classe_exercice.css' /><link rel='stylesheet' type='text/css' href='reglages_locaux.css'><title>" + exerciseTitle + "</title></head><body>" + printHtmlContent + "</body></html>";
		string path = IOOperations.GetCurrentPathToThisFolder (m_browser.CurrentURL) + "/print.html";
		try {
			File.WriteAllText (path, printHtmlContent);
		} catch (Exception e) {
			// A failed write is logged, and the file is not opened.
			Debug.Log (e.Message);
			return;
		}


		Application.OpenURL (path);

	}

	public void MoveToCahier ()
	{
		Debug.Log ("----------------click Movetocahier");
		// Runs the browser-side step first, then copies the temporary save into the cahier.
		m_browser.MoveToCahier ();
		MoveAnswersFromManualToCahier ();
	}

	void CheckIfLastPage ()
	{
		m_browser.ExecuteJS (SetTotalPages, js_isLastPage);
	}

	void HideOupsButton ()
	{
		m_browser.HideElement (JS_BUTTON_OUPS);
	}

	public void ClickedNext ()
	{
		commentBox.SaveCommentOfCurrentPage ();
		CheckIfLastPage ();
		// Example: if the end marker showed at page 4, totalPages is 4, and next stays on page 4
		// after saving the comment.
		if (!IsLastPage ()) {
			currentPage += 1;
			ShowComment ();
			HideOupsButton ();
		}
	}
	public void ClickedBack ()
	{
		commentBox.SaveCommentOfCurrentPage ();
		// Page 0 is the floor; back still saves the comment there.
		if (currentPage != 0) {
			currentPage -= 1;
			ShowComment ();
			HideOupsButton ();
		}
	}


	public void ShowComment ()
	{
		ExerciseItem exerciseItem = SaveManager.Instance.FindExercise (ContentHandler.Instance.WebviewUrl);
		// Example: with 2 comments and page 2, one "Observations: " entry is added. At most one
		// entry is added per call.
		if (currentPage > exerciseItem.TeachersComments.Count - 1) {
			exerciseItem.TeachersComments.Add ("Observations: ");
		}
		// Clears the box before the current page's comment is displayed.
		commentBox.ResetCommentBox ();
		commentBox.DisplayPageComment ();
	}

	public void SetTotalPages (string displayStatus)
	{
		// Other values, such as "none", keep totalPages at its previous value.
		if (displayStatus == "block") {
			totalPages = currentPage;
		}
	}

	bool IsLastPage ()
	{
		return currentPage == totalPages;
	}
	public void GetClassMethodNames (Type type)
	{
		MethodInfo[] methods = type.GetMethods ();
		foreach (MethodInfo p in methods) {
		}
	}
}
