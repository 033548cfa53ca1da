/*
 * Opens the first saved exercise in the linked WebviewManager, or removes a key from its local
 * save. InitAndDestroy and RemoveItemFromLocalSave then destroy this object after one second.
 */
using System.Collections;
using UnityEngine;

public class WebviewLocalStorageInit : MonoBehaviour
{
	public WebviewManager webviewManager;
	public void InitStorage ()
	{
		// With no saved exercises nothing opens, but InitAndDestroy still destroys the object.
		if (SaveManager.Instance.AllExercises.Count > 0) {
			webviewManager.OpenPage (SaveManager.Instance.AllExercises [0].Filepath);
		}
	}
	public void InitAndDestroy ()
	{


		InitStorage ();
		StartCoroutine (WaitAndDestroy ());

	}

	public void RemoveItemFromLocalSave (string key)
	{
		webviewManager.RemoveItemFromLocalSave (key);
		StartCoroutine (WaitAndDestroy ());
	}

	IEnumerator WaitAndDestroy ()
	{
		yield return new WaitForSeconds (1F);
		Destroy (gameObject);
	}
}
