using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Ionic.Zip;

public class CommentBox : MonoBehaviour {

    public InputField commentInput;
    public WebviewManager webviewManager;

    private ExerciseItem currentExercise;

    private Text commentText;

    public string FolderPath
    {
        // This assumes the URL has a "/". Without one, LastIndexOf returns -1 and Substring
        // throws.
        get { return ContentHandler.Instance.WebviewUrl.Substring(0, ContentHandler.Instance.WebviewUrl.LastIndexOf("/")); }
    }

    public string ExerciseName
    {
        get { return Path.GetFileNameWithoutExtension(ContentHandler.Instance.WebviewUrl); }
    }

    public string CommentSavePath
    {
        get { return FolderPath + "/" + ExerciseName + ".dat"; }
    }

    // Use this for initialization
    void Start () {
        // The exercise is looked up once at start, so a later change of WebviewUrl keeps using
        // this exercise.
        currentExercise = SaveManager.Instance.FindExercise(ContentHandler.Instance.WebviewUrl);
    }
	
    [SerializeField]
    public string Comment
    {
        get { return commentInput.text; }
        set { commentInput.text = value; }
    }

    //Complies with the current page of the PDF
    public void DisplayPageComment()
    {
        // The page number is used as the key or index into TeachersComments, so that entry must
        // already exist for the current page.
        Comment = currentExercise.TeachersComments[webviewManager.CurrentPage];
    }

    //Saves comment of the current pdf page based on current page position
    public void SaveCommentOfCurrentPage()
    {
        currentExercise.TeachersComments[webviewManager.CurrentPage] = Comment;

        // sets the IsCorrected based on trimmed text matching
        if(!Comment.Trim().Equals("Observations: ".Trim()))
        {
            currentExercise.IsCorrected = true;
        }
    }

    //Saves the comment of the current page and writes the exercises to disk
    public void OnEndTyping()
    {
        // The comment is stored before writing so the saved XML includes the latest text.
        SaveCommentOfCurrentPage();
        SaveManager.Instance.SaveExercisesXML();
    }

    //Sets the character limit of the comment input to 0
    public void ResetCommentBox()
    {
        // In Unity UI a limit of 0 means no character limit.
        commentInput.characterLimit = 0;
    }
}
