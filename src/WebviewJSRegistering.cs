/*
 * Wires the embedded browser's page buttons to C# handlers by registering named functions and
 * injecting jQuery click handlers that call them. InitWebview picks, by the current section,
 * between exercise wiring and manual-index wiring, each run once the browser is ready. A click on
 * a web exercise in the index then wires that exercise as well. Exercise wiring registers quit,
 * print, restart and erase, then either inserts a move button or, in the workbook, sets up page
 * navigation tracked by currentPage and totalPages, with a teacher comment shown for each page.
 * Quitting reloads the section content and runs InitWebview again.
 */
using System;
using System.IO;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;


public class WebviewJSRegistering : MonoBehaviour
{

	Browser browser;
	string exerciseUrl;
	string exerciseTitle;
	/// <summary>
	/// -1 means no page yet; in the workbook, exercise wiring resets it to -1 and then raises it to
	/// 0 for the first page.
	/// </summary>
	private int currentPage = -1;
	public int CurrentPage {
		get{ return currentPage; }
	}
	/// <summary>
	/// Stands for an unknown end. It is lowered to the current page once the end marker is seen
	/// displayed, so IsLastPage stays false until then.
	/// </summary>
	private int totalPages = 100000;

	public CommentBox commentBox;
	public bool hasBeenInitialized;


	void Start ()
	{
		browser = gameObject.GetComponent<Browser> ();
		InitWebview ();

	}

	public void InitWebview ()
	{
		// The flag is set even when no section matched, so later calls do nothing until
		// AskedToQuitWebview clears it.
		if (!hasBeenInitialized) {
			if (Section.CurrentSection == "Exercises" || Section.CurrentSection == "Workbook") {
				browser.WhenReady(AttachCallbacksToExercise);
			} else if (Section.CurrentSection == "Manuals") {
				browser.WhenReady(AttachCallbacksToManualExerciseButtons);

			}
		}
		hasBeenInitialized = true;

	}

	private void AttachCallbacksToManualExerciseButtons ()
	{
		browser.RegisterFunction ("onClickOnExercise", delegate (JSONNode args) {

			GetClickedItem (args); 
		});
		// Each element with class be sends the page URL and its own href to the handler as args[0]
		// and args[1].
		browser.EvalJS("$('.be').click(function () { onClickOnExercise(window.location.href, $(this).attr('href')); })");


	}
	private void GetClickedItem (JSONNode args)
	{
		string htmlURL = (string)args [0];
		string htmlFilename = (string)args [1];
		// Example: page ".../index.html" with href "ex3.html" gives ".../ex3.html". Every
		// occurrence of index.html in the URL is replaced.
		exerciseUrl = htmlURL.Replace ("index.html", htmlFilename);

		// Only web paths get exercise wiring; other hrefs only set exerciseUrl.
		if (CFExtension.IsWebPath (htmlFilename)) {
			AttachCallbacksToExercise ();
		}
	}

	private void AttachCallbacksToExercise ()
	{
		// Restart and erase both call back into this method, so page counting starts over from -1
		// each time.
		currentPage = -1;
		
		AttachCallbackToQuitButton();
		AttachCallbackToPrintButton();
		
		AttachCallbackToRestartButton();
		AttachCallbackToEraseAnswersButton();
		
		// The else-if repeats the negated test, so the second branch is simply the workbook case.
		if (Section.CurrentSection != "Workbook") {
			InsertMoveButton();
		} else if (Section.CurrentSection == "Workbook") {

			AttachCallbackToButtonNext();
			AttachCallbackToButtonBack();
			HideEraseAnswersButton();
			HideOupsButton();
			// Moves the page from -1 to 0, so ShowComment works on the first page.
			currentPage += 1;
			ShowComment();
			
		}
	}


	private void AttachCallbackToQuitButton ()
	{	
		browser.RegisterFunction ("onClickOnQuit", delegate (JSONNode args) {
			
			AskedToQuitWebview(args);	
		});

		browser.EvalJS("$('#cahier_bouton_fermer').click(function () { onClickOnQuit()})");
	}

	private void AskedToQuitWebview (JSONNode args)
	{	 
		// With no current screen nothing happens, and the initialized flag stays set.
		if (ContentHandler.Instance.CurrentScreen != null) {
			if (Section.CurrentSection == "Exercises") {
				ContentHandler.Instance.ClearMainContent ();
				ContentHandler.Instance.LoadContent ("Scroll View");
			} else if (Section.CurrentSection == "Workbook") {
				ContentHandler.Instance.ClearMainContent ();
				ContentHandler.Instance.LoadContent ("Book View");
			}
			// Clearing the flag lets InitWebview wire the reloaded content again.
			hasBeenInitialized = false;
			InitWebview();
			
		}
	}

	private void AttachCallbackToRestartButton ()
	{
		browser.RegisterFunction ("onClickOnRestart", delegate (JSONNode args) {
			AttachCallbacksToExercise();
		});

		// The string passed to the handler is ignored, and the handler reruns exercise wiring.
		browser.EvalJS("$('#cahier_bouton_revenir').click(function () { onClickOnRestart('" + "Clicked to restart!" + "')})");
	}

	private void AttachCallbackToEraseAnswersButton ()
	{
		browser.RegisterFunction ("onClickOnErase", delegate (JSONNode args) {
			AttachCallbacksToExercise();
		});

		browser.EvalJS("$('#cahier_bouton_reset').click(function () { onClickOnErase ('" + "Clicked to erase!" + "')})");
	}



	private void AttachCallbackToPrintButton ()
	{
		browser.RegisterFunction ("onClickOnPrint", delegate (JSONNode args) {
			WriteHTMLFile(args);
		});

		// Sends the outerHTML of the element with id print to WriteHTMLFile.
		browser.EvalJS("$('#cahier_bouton_imprimer').click(function () { onClickOnPrint(document.getElementById('print').outerHTML)})");
	}

	private void WriteHTMLFile (JSONNode args)
	{	

		// The first argument is the print element's outerHTML, kept whole.
		string printHtmlContent = (string)args[0];

		// The stylesheet links are relative, so they resolve against the folder that print.html is
		// written to.
		printHtmlContent = "<html><head><link rel='stylesheet' type='text/css' href='communs/classe_cahier.css' /><link rel='stylesheet' type='text/css' href='communs/classe_exercice.css' /><link rel='stylesheet' type='text/css' href='reglages_locaux.css'><title>" + exerciseTitle + "</title></head><body>" + printHtmlContent + "</body></html>";
		string path = IOOperations.GetCurrentPathToThisFolder (browser.Url) + "/print.html";
		try {
			File.WriteAllText (path, printHtmlContent);
		} catch (Exception e) {
			Debug.Log (e.Message);
			return;
		}


		Application.OpenURL (path);

	}

	private void InsertMoveButton ()
	{	
		
		// The click handler is attached only after the insert script completes, so the target
		// button already exists.
		browser.EvalJS ("$(\"<div><button class='cahier_bouton_fin' id='cahier_bouton_move' type='button'>Je range mon cahier du jour</button></div>\").insertBefore('#cahier_bouton_fermer')").Then (args => {
			AttachCallbackToMoveButton ();
		});

		
	}

	private void AttachCallbackToMoveButton ()
	{
		browser.RegisterFunction ("onClickOnMove", delegate (JSONNode args) {
			MoveToCahier();
		});

		browser.EvalJS("$('#cahier_bouton_move').click(function () { onClickOnMove()})");
	}

	private void MoveToCahier ()
	{
		// Passes the current page's file name, for example "ex3.html" from ".../ex3.html", along
		// with the current manual ID.
		SaveManager.Instance.MoveToCahier (Path.GetFileName (browser.Url), ContentHandler.Instance.CurrentManualID);
	}



	private void AttachCallbackToButtonNext ()
	{
		
		browser.RegisterFunction ("onNextClicked", delegate (JSONNode args) {
			ClickedNext ();
		});

		// Both the arrow and the right-hand control advance the page.
		browser.EvalJS ("$('#fleche').click(function () { onNextClicked()})");
		browser.EvalJS ("$('#cright').click(function () { onNextClicked()})");



	}

	private void AttachCallbackToButtonBack ()
	{
		browser.RegisterFunction ("onBackClicked", delegate (JSONNode args) {
			ClickedBack ();
		});

		browser.EvalJS ("$('#cleft').click(function () { onBackClicked()})");

	}

	void CheckIfLastPage ()
	{
		// The display value of the .pagefin element is delivered through Then and passed on as a
		// string.
		browser.EvalJS ("$('.pagefin').css('display')").Then (displayStatusNode => {
			SetTotalPages(displayStatusNode.Value.ToString());
		});
	}

	void ClickedNext ()
	{
		commentBox.SaveCommentOfCurrentPage ();
		CheckIfLastPage ();
		// Example: if the end marker showed when currentPage was 4, totalPages becomes 4, and
		// further next clicks only save the comment.
		if (!IsLastPage ()) {
			currentPage += 1;
			ShowComment ();
			HideOupsButton ();
		}
	}

	void ClickedBack ()
	{
		commentBox.SaveCommentOfCurrentPage ();
		// Page 0 is the lower bound; back does nothing there except save the comment.
		if (currentPage != 0) {
			currentPage -= 1;
			ShowComment ();
			HideOupsButton ();
		}
	}

	void HideOupsButton ()
	{
		browser.EvalJS ("$('#oups').hide()");
	}

	void HideEraseAnswersButton ()
	{
		browser.EvalJS ("$('#cahier_bouton_reset').hide()");

	}

	void ShowComment ()
	{ 
		ExerciseItem exerciseItem = SaveManager.Instance.FindExercise (ContentHandler.Instance.WebviewUrl);
		// Example: with 2 stored comments and currentPage 2, one "Observations: " entry is added
		// so the page has a slot. At most one entry is added per call.
		if (currentPage > exerciseItem.TeachersComments.Count - 1) {
			exerciseItem.TeachersComments.Add ("Observations: ");
		}
		commentBox.DisplayPageComment ();
	}

	void SetTotalPages (string displayStatus)
	{
		// Any other display value, such as "none", leaves totalPages unchanged.
		if (displayStatus == "block") {
			totalPages = currentPage;
		}
	}

	bool IsLastPage ()
	{
		return currentPage == totalPages;
	}
}
