using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ExerciseButton : MonoBehaviour
{
	public Text     buttonText;
	public Image    image;
	public Button   button;
	public GameObject wordLogo;
	public GameObject geoGebraLogo;
	public GameObject pdfLogo;
	public GameObject deleteButton;
	public GameObject moveButton;
	public GameObject toggleButton;
	public GameObject hitboxDisrupt;
	public ExternalProcessLauncher externalProcess;
	public GameObject parentContainerToRefresh;

	private string path;
	private string section;

	public string Path { get { return path; } }
	// Takes an exercise and sets up the button for it according to its file type.
	// Call this before using any other methods
	public void Initialize(ExerciseItem exercise, string pSection, GameObject parentToRefresh = null)
	{
		// Everything below relies on Filepath being non-null. Otherwise the button destroys
		// itself.
		if(exercise.Filepath != null)
		{
			section = pSection;
			path = exercise.Filepath;

			SetupButtonColor(section);
			buttonText.text = exercise.FullTitle;
			wordLogo.SetActive(path.IsWordPath() || path.IsLibreOfficePath());
			geoGebraLogo.SetActive(path.IsGeoGebraPath());
			pdfLogo.SetActive(path.IsPdfPath());
			// Web or other? Setting up a button click accordingly
			if(path.IsWebPath())
			{
				SetupButtonForWeb(button);
			}
			else
			{
				SetupButtonExternalApplication();
			}

			// Possibility of disrupting the hitboxes to TMP input fields based on the child order in the hierachy
			bool interactable = section.Equals("Exercises");
			deleteButton.SetActive(   interactable);
			toggleButton.SetActive(   interactable);
			hitboxDisrupt.SetActive(  interactable);
		}
		else
		{
			Debug.LogError("Filepath provided is null");
			Destroy(gameObject);
		}
	}

	// Initialize: sets the graphical cahracteristics of the button
	public void SetupButtonColor(string section)
	{
		ExerciseItem exerciseItem = SaveManager.Instance.FindExercise(path);

		// Workbook exercises not yet corrected are shown at half alpha of the section colour.
		// FindExercise must find the path, or this dereferences null.
		if (exerciseItem.IsInWorkbook && !exerciseItem.IsCorrected)
		{
			image.color = CFColor.GetHalfAlpha(CFColor.GetColor(section));
		}
		else
		{
			image.color = CFColor.GetColor(section);
		}
	}

	// Initialize: clear onclick events for safety, set it has the onclick for webview elements
	public void SetupButtonForWeb(Button button)
	{
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => { OnWebClicked();});
	}

	// Initialize : clears onclick events for safety, and set the button onclick for external apps
	public void SetupButtonExternalApplication()
	{
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(() => { externalProcess.LaunchExternal(path);});

		// External files are not shown in a webview, so no exercise is current.
		ContentHandler.Instance.CurrentExerciseItem = null;
	}

	// Button clicked on this webview element: load the current exercise
	public void OnWebClicked()
	{
		// section + " - Webview" must be a screenContents key, such as "Exercises - Webview". The
		// exercise is set after loading because the getter only returns it on webview screens.
		ContentHandler.Instance.LoadContent(section + " - Webview", path);
		ContentHandler.Instance.CurrentExerciseItem = SaveManager.Instance.FindExercise(path);
	}

	// Clicked on the delete button: shows popup to delete the exercise
	public void OnDeleteClicked()
	{
		SectionExercises sectionExercises = ContentHandler.Instance.CurrentScreen.GetComponent<SectionExercises>();
		sectionExercises.SingleItemToDelete = this;
		sectionExercises.ShowDeletePopup();
	}

	// Mass exercise deletion toggle
	public void OnToggle(bool isChecked)
	{
		ContentHandler.Instance.CurrentScreen.GetComponent<SectionExercises>().AddSelectedItem(this, isChecked);
	}

	// Clicked on the move button: shows popup to move the exercise to the workbook
	public void OnMoveClicked()
	{
		// The popup receives the path so it knows which file to move into the workbook.
		PopupHandler.Instance.Display("External Exercise to Move");
		PopupHandler.Instance.GetCurrent().GetComponent<ExternalExerciseToWorkbook>().FilePath = path;
	}

	// Delete the exercise and the button component
	public void DeleteExercise()
	{
		Destroy(this.gameObject);
		if (parentContainerToRefresh != null)
		{
			SectionExercises sectionExercises = parentContainerToRefresh.GetComponent<SectionExercises>();
			if(sectionExercises)
			{
				sectionExercises.RefreshExerciseButtons();
			}
		}
	}
}
