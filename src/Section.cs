/*
 * Holds the current and previous section names in static fields shared app-wide; setting
 * CurrentSection leaves PreviousSection unchanged, so callers set both.
 */
using UnityEngine;

/// Manages where the user is in the app. Used to control saving
public class Section : MonoBehaviour {

	public const string MAIN_MENU = "Main Menu";
	public const string WORKBOOK = "Workbook";
	public const string EXERCISES = "Exercises";
	public const string MANUALS = "Manuals";

	public static string previousSection = string.Empty;
	private static string currentSection = MAIN_MENU;

	public static string PreviousSection {
		get { return previousSection; }
		set { previousSection = value; }
	}

	public static string CurrentSection {
		get { return currentSection; }
		set { currentSection = value; }
	}

	/// <summary>
	/// True while the names differ, including at startup, when previous is empty and current is
	/// MAIN_MENU.
	/// </summary>
	public static bool IsSectionChanged() {
		return !currentSection.Equals(previousSection);
	}

}
