using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Exercise Exists In Workbook" popup: confirming brings the exercise back to the exercises.
/// </summary>
public class PopupExerciseReimport : PopupBehaviour
{
    public Text DisplayText;
    public ExerciseItem ExistingExercise;

    public override void OnConfirm()
    {
        SaveManager.Instance.ReimportWorkbookExercise(ExistingExercise);
        SectionExercises sectionExercises = ContentHandler.Instance.CurrentScreen.GetComponent<SectionExercises>();
        if (sectionExercises != null)
        {
            sectionExercises.RefreshExerciseButtons();
        }
        Close();
    }
}
