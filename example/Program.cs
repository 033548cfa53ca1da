// The start: builds the main scene the scripts look up and wire (what the Unity scene and its
// prefabs hold), then runs the stand-in engine's frames until Application.Quit(). Tests build their
// scene through BuildScene too.
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ZenFulcrum.EmbeddedBrowser;

namespace PritaDex
{
    public static class Program
    {
        /// <summary>
        /// Resource path prefix for every main-screen prefab; names are appended directly, so
        /// SCREENS + "Manuals - Webview" registers "Prefabs/Main Screen Content/Manuals - Webview".
        /// </summary>
        const string SCREENS = "Prefabs/Main Screen Content/";

        public static int Main(string[] args)
        {
            BuildScene();
            // One frame runs before the checks below, so they read the screen titles and the BG
            // image as that frame left them.
            Engine.RunFrame();
            // First throws when no screen-title entry has a node that is active, so Main stops
            // here if no screen is shown; entries without a node are skipped rather than
            // dereferenced.
            string title = ContentHandler.screenTitles.First(t => t.Value.node != null && t.Value.node.activeSelf).Key;
            Color32 background = GameObject.Find("BG").GetComponent<Image>().color;
            Debug.Log("Screen loaded: " + ContentHandler.Instance.CurrentScreenName + "; title: " + title + "; BG colour: " + background);
            // The process exit code is whatever Run returns once the frame loop ends.
            return Run();
        }

        /// <summary>Runs frames until the program calls Application.Quit(); the exit code is 0.</summary>
        public static int Run()
        {
            // The quit flag is checked before each frame, so a quit requested during a frame lets
            // that frame finish and no further frame starts.
            while (!Application.IsQuitRequested)
            {
                Engine.RunFrame();
                // DeltaTime is in seconds and the cast truncates, so 0.0166 s gives a 16 ms pause;
                // a value under 1 ms gives Sleep(0).
                Thread.Sleep((int)(Engine.DeltaTime * 1000));
            }
            return 0;
        }

        /// <summary>
        /// Passing false to SetParent keeps the new object's local transform unchanged instead of
        /// preserving its world position under the parent.
        /// </summary>
        static GameObject Node(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// The component goes on a new child named name, not on parent; callers use .gameObject on
        /// the result to reach that child.
        /// </summary>
        static T Add<T>(GameObject parent, string name) where T : Component
        {
            return Node(parent, name).AddComponent<T>();
        }

        static GameObject Prefab(string path)
        {
            // The object is named after the last path segment, so "Prefabs/Popups/Quit" gives
            // "Quit"; a path without '/' makes LastIndexOf -1 and keeps the whole path.
            return Resources.Register(path, new GameObject(path.Substring(path.LastIndexOf('/') + 1)));
        }

        static T Popup<T>(string name) where T : PopupBehaviour
        {
            GameObject popup = Prefab("Prefabs/Popups/" + name);
            // The "Message" Text is the only Text under a popup prefab, which is what
            // GetComponentInChildren<Text> in BuildScreens relies on.
            Add<Text>(popup, "Message");
            return popup.AddComponent<T>();
        }

        /// <summary>The scene objects, then the prefabs; the scene wakes up once everything is wired.</summary>
        public static void BuildScene()
        {
            var canvas = new GameObject("Canvas");
            // Canvas and manager stay inactive while their fields are wired and are switched on
            // together at the end, canvas first, so no component wakes up with unset references.
            canvas.SetActive(false);
            Add<Image>(canvas, "BG");
            Node(canvas, "Main Content").AddComponent<RectTransform>();
            Node(canvas, "Top Middle");

            TopLeft topLeft = Add<TopLeft>(canvas, "Top Left");
            // Each button is a child of Top Left, and each Text below is a child of its own
            // button, not of Top Left.
            topLeft.quitButton = Add<Button>(topLeft.gameObject, "Quit Button").gameObject;
            topLeft.homeButton = Add<Button>(topLeft.gameObject, "Home Button").gameObject;
            topLeft.backButton = Add<Button>(topLeft.gameObject, "Back Button").gameObject;
            topLeft.quitText = Add<Text>(topLeft.quitButton, "Text");
            topLeft.homeText = Add<Text>(topLeft.homeButton, "Text");
            topLeft.backText = Add<Text>(topLeft.backButton, "Text");

            TopRight topRight = Add<TopRight>(canvas, "Top Right");
            topRight.cfLogo = Add<Button>(topRight.gameObject, "Logo").gameObject;
            topRight.userSpace = Node(topRight.gameObject, "User Space");
            // The User Name text is created but not stored in any TopRight field.
            Add<Text>(topRight.userSpace, "User Name");
            topRight.logout = Add<Button>(topRight.gameObject, "Logout Button").gameObject;
            topRight.logoutText = Add<Text>(topRight.logout, "Text");

            var manager = new GameObject("ObjectManager");
            manager.SetActive(false);
            // All manager components share the one ObjectManager object, which stays inactive
            // until BuildScene ends.
            manager.AddComponent<GameManager>();
            SaveManager saveManager = manager.AddComponent<SaveManager>();
            ContentHandler contentHandler = manager.AddComponent<ContentHandler>();
            manager.AddComponent<PinetCommunication>();
            manager.AddComponent<CFMessages>();
            manager.AddComponent<PopupHandler>();
            LoadingPopup loading = Add<LoadingPopup>(manager, "Loading Popup");
            Add<Text>(loading.gameObject, "Text");
            // Deactivated explicitly so it stays hidden when the manager is switched on;
            // LoadingPopup.Show turns it back on.
            loading.gameObject.SetActive(false);

            GameObject saveLoader = Prefab("Prefabs/Webview Save Loader");
            saveLoader.AddComponent<Browser>();
            // WebviewLocalStorageInit is pointed at the WebviewManager on its own object.
            saveLoader.AddComponent<WebviewLocalStorageInit>().webviewManager = saveLoader.AddComponent<WebviewManager>();
            saveManager.WebviewSaveLoaderPrefab = saveLoader;
            // SaveManager and ContentHandler get the same prefab object.
            contentHandler.WebviewSaveLoader = saveLoader;

            // Screens are registered before activation, so every prefab exists when the scene's
            // components wake.
            BuildScreens();

            canvas.SetActive(true);
            manager.SetActive(true);
        }

        static void BuildScreens()
        {
            AccountCreation signUp = Prefab(SCREENS + "Main Menu - Account Creation").AddComponent<AccountCreation>();
            AccountForm(signUp, true);
            signUp.firstName = Add<InputField>(signUp.gameObject, "First Name");
            signUp.lastName = Add<InputField>(signUp.gameObject, "Last Name");
            // The login screen reuses AccountCreation without name fields; FieldValidation treats
            // null fields as filled, so login checks only email and password.
            AccountForm(Prefab(SCREENS + "Main Menu - Login").AddComponent<AccountCreation>(), true);
            // withPassword is false here, so only the email field is validated.
            AccountForm(Prefab(SCREENS + "Main Menu - Ask Reset Password").AddComponent<AskPasswordReset>(), false);

            GameObject manualButton = Prefab("Prefabs/Buttons/Manual Button");
            ManualButton manualScript = manualButton.AddComponent<ManualButton>();
            // The Button sits on the prefab root; only Delete Button is a child.
            manualScript.button = manualButton.AddComponent<Button>();
            Add<Text>(manualButton, "Title");
            manualScript.deleteButton = Add<Button>(manualButton, "Delete Button");

            SectionManuals manuals = Prefab(SCREENS + "Manuals - Selection").AddComponent<SectionManuals>();
            manuals.manualButtonTemplate = manualButton;
            manuals.content = Node(manuals.gameObject, "Content");
            manuals.noManual = Node(manuals.gameObject, "No Manual");
            manuals.noManualMainText = Add<Text>(manuals.noManual, "Main Text");
            manuals.noManualEmail = Add<Text>(manuals.noManual, "Email");

            GameObject exerciseButton = Prefab("Prefabs/Buttons/Exercise Button");
            ExerciseButton exerciseScript = exerciseButton.AddComponent<ExerciseButton>();
            exerciseScript.image = exerciseButton.AddComponent<Image>();
            exerciseScript.button = exerciseButton.AddComponent<Button>();
            // Image, Button and the launcher share the prefab root; the logos and the delete, move
            // and toggle nodes below are bare children.
            exerciseScript.externalProcess = exerciseButton.AddComponent<ExternalProcessLauncher>();
            exerciseScript.buttonText = Add<Text>(exerciseButton, "Title");
            exerciseScript.wordLogo = Node(exerciseButton, "Word Logo");
            exerciseScript.geoGebraLogo = Node(exerciseButton, "GeoGebra Logo");
            exerciseScript.pdfLogo = Node(exerciseButton, "PDF Logo");
            exerciseScript.deleteButton = Node(exerciseButton, "Delete Button");
            exerciseScript.moveButton = Node(exerciseButton, "Move Button");
            exerciseScript.toggleButton = Node(exerciseButton, "Toggle");
            exerciseScript.hitboxDisrupt = Node(exerciseButton, "Hitbox Disrupt");

            SectionExercises exercises = Prefab(SCREENS + "Exercises - Scroll View").AddComponent<SectionExercises>();
            // The Exercises and Workbook sections use the same exercise button prefab as their
            // template.
            exercises.exerciseButtonTemplate = exerciseButton;
            exercises.objectList = Node(exercises.gameObject, "Object List");
            exercises.noExerciseText = Add<Text>(exercises.gameObject, "No Exercise Text").gameObject;
            exercises.deleteButton = Add<Button>(exercises.gameObject, "Delete Button").gameObject;
            // deleteButtonExt lives on the same child object as deleteButton.
            exercises.deleteButtonExt = exercises.deleteButton.AddComponent<ButtonExtension>();
            exercises.deleteText = Add<Text>(exercises.deleteButton, "Text");
            exercises.animator = exercises.gameObject.AddComponent<Animator>();
            exercises.dropboxImport = Add<Text>(exercises.gameObject, "Dropbox Import Text");
            exercises.desktopImport = Add<Text>(exercises.gameObject, "Desktop Import Text");

            SectionWorkbook workbook = Prefab(SCREENS + "Workbook - Book View").AddComponent<SectionWorkbook>();
            workbook.exerciseButtonTemplate = exerciseButton;
            workbook.dayLabel = Add<Text>(workbook.gameObject, "Day");
            workbook.exercisesListContent = Node(workbook.gameObject, "Exercises");
            workbook.buttonPrev = Add<Button>(workbook.gameObject, "Previous Button");
            workbook.buttonPrevExt = workbook.buttonPrev.gameObject.AddComponent<ButtonExtension>();
            workbook.buttonNext = Add<Button>(workbook.gameObject, "Next Button");
            workbook.buttonNextExt = workbook.buttonNext.gameObject.AddComponent<ButtonExtension>();
            workbook.scrollbar = Add<Scrollbar>(workbook.gameObject, "Scrollbar");

            Webview("Manuals - Webview");
            Webview("Exercises - Webview");
            WebviewManager workbookView = Webview("Workbook - Webview");
            // Only the workbook webview gets a comment box, which holds a back-reference to that
            // webview's manager.
            workbookView.commentBox = Add<CommentBox>(workbookView.gameObject, "Comment Box");
            workbookView.commentBox.webviewManager = workbookView;
            workbookView.commentBox.commentInput = Add<InputField>(workbookView.commentBox.gameObject, "Comment");

            // These five popups carry the plain PopupBehaviour with no subclass.
            foreach (string name in new[] { "Notification Generic", "Account Activation", "Password Reset", "Exercise Exists", "Exercise Moved" })
                Popup<PopupBehaviour>(name);
            Popup<QuitPopup>("Quit");
            Popup<ConfirmDeletePopup>("Confirm Delete");
            PopupRelog relog = Popup<PopupRelog>("Token Expired Relog");
            // This picks up the "Message" Text that Popup added, the only Text in the prefab.
            relog.instructionsText = relog.GetComponentInChildren<Text>();
            PopupExerciseReimport reimport = Popup<PopupExerciseReimport>("Exercise Exists In Workbook");
            reimport.DisplayText = reimport.GetComponentInChildren<Text>();
            Popup<ExternalExerciseToWorkbook>("External Exercise to Move");
        }

        /// <summary>
        /// Fills the fields every account form shares; password is added only when withPassword is
        /// true, and the rest stay null.
        /// </summary>
        static void AccountForm(FieldValidation form, bool withPassword)
        {
            form.email = Add<InputField>(form.gameObject, "Email");
            if (withPassword) form.password = Add<InputField>(form.gameObject, "Password");
            form.requestError = Add<Text>(form.gameObject, "Request Error");
            form.sectionTitle = Add<Text>(form.gameObject, "Section Title");
        }

        /// <summary>
        /// Browser and WebviewManager go on the screen prefab's root, and the manager is returned
        /// for further wiring.
        /// </summary>
        static WebviewManager Webview(string name)
        {
            GameObject screen = Prefab(SCREENS + name);
            screen.AddComponent<Browser>();
            return screen.AddComponent<WebviewManager>();
        }
    }
}
