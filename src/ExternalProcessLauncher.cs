using UnityEngine;
using System.Collections;
using System.Diagnostics;

public class ExternalProcessLauncher : MonoBehaviour
{
	public void LaunchExternal(string pPath)
	{
		// A fresh Process is created for every launch.
		StartCoroutine(StartProcessAndShowPopup(new Process(), pPath));
	}

	private void SetupAndStart(Process process) { }

	// Launches an independant process, and show the popup whilst it is open
	private IEnumerator StartProcessAndShowPopup(Process process, string path)
	{
		// The file path itself is started, so the operating system picks the program associated
		// with it.
		process.StartInfo.FileName = path;
		process.Start();
		process.Dispose();

		// The popup appears after a fixed 5 seconds, whether or not the program has opened or
		// closed.
		yield return new WaitForSeconds(5);

		// Moving to the Workbook is only offered outside of the Workbook
		if (!Section.CurrentSection.Equals("Workbook"))
		{
			PopupHandler.Instance.Display("External Exercise to Move");
			PopupHandler.Instance.GetCurrent().GetComponent<ExternalExerciseToWorkbook>().FilePath = path;
		}
	}
}
