using UnityEngine;
using System.IO;

/// <summary>
/// "External Exercise to Move" popup: confirming moves the file to the workbook.
/// </summary>
public class ExternalExerciseToWorkbook : PopupBehaviour
{
    public string FilePath;

    public override void OnConfirm()
    {
        SaveManager.Instance.MoveToCahier(Path.GetFileName(FilePath), ContentHandler.Instance.CurrentManualID);
        SectionExercises sectionExercises = ContentHandler.Instance.CurrentScreen.GetComponent<SectionExercises>();
        if (sectionExercises != null)
        {
            sectionExercises.RefreshExerciseButtons();
        }
        Close();
    }
}
