/*
 * Holds the metadata for one exercise file as a serializable record. It derives the file's path,
 * key and titles from the file name, the book fields and the location flags. Filepath is rebuilt
 * under SaveManager.Instance.LocalUserPath on every read. Key and both titles are then read
 * through IOOperations from that path, so they follow the current flags.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System;

[System.Serializable]
public class ExerciseItem
{
	private string bookName;
	private int    bookID;
	private string filenameWithExtension;
	private string path;
	private string filepath;
	private string dateCompleted;
	private DateTime dateTimeCompleted;

	private bool isInManuals   = false;
	private bool isInExercises = false;
	private bool isInWorkbook  = false;

	private bool isCorrected = false;

	private string exerciseKey;

	public ExerciseItem() { }

	private List<string> teachersComments = new List<string>();

	public string BookName
	{
		get
		{
			return bookName;
		}
		set
		{
			bookName = value;
		}
	}

	public int BookID
	{
		set
		{
			bookID = value;
		}
		get
		{
			return bookID;
		}
	}

	public string ExerciseFileName
	{
		get
		{
			return filenameWithExtension;
		}
		set
		{
			filenameWithExtension = value;
		}
	}

	public bool IsCorrected
	{
		get
		{
			return isCorrected;
		}
		set
		{
			isCorrected = value;
		}
	}

	public string Key
	{
		get
		{
			return IOOperations.GetHTMLExerciseKey (Filepath);
		}
	}

	/// <summary>
	/// Each read rebuilds the path from ExerciseFileName and the flags, replacing whatever the
	/// setter stored. For a manual item with BookID 12 and file "ex1.html", the result is
	/// LocalUserPath + "12_ex1/ex1.html".
	/// </summary>
	public string Filepath
	{
		get
		{
			if(IsInManuals)
			{
				filepath = SaveManager.Instance.LocalUserPath + BookID + "_" + Path.GetFileNameWithoutExtension(ExerciseFileName) + "/" + ExerciseFileName;
			}
			else if(ExerciseFileName.IsWebPath())
			{
				filepath = SaveManager.Instance.LocalUserPath + Path.GetFileNameWithoutExtension(ExerciseFileName) + "/" + ExerciseFileName;
			}
			else
			{
				filepath = SaveManager.Instance.LocalUserPath + ExerciseFileName;
			}
			return filepath;
		}
		set
		{
			filepath = value;
		}
	}

	/// <summary>
	/// Excluded from XML serialization; the title is read from the file at Filepath on each access.
	/// </summary>
	[XmlIgnore]
	public string Title
	{
		get
		{
			if(Filepath.IsWebPath())
			{
				return IOOperations.GetHtmlTitle(Filepath, null);
			}
			else
			{
				return IOOperations.GetNonHtmlTitle(Filepath, null);
			}
		}
	}

	[XmlIgnore]
	public string FullTitle
	{
		get
		{
			string fullTitle = string.Empty;
			if(IsInManuals)
			{
				fullTitle += (BookName + " - ");
			}
			fullTitle += Title;
			return fullTitle;
		}
	}


	public DateTime DateTimeCompleted
	{
		get
		{
			return this.dateTimeCompleted;
		}
		set
		{
			this.dateTimeCompleted = value;
		}
	}

	/// <summary>
	/// The location setters keep flags paired. Setting IsInManuals sets isInExercises to the
	/// opposite value but leaves isInWorkbook unchanged. IsInExercises and IsInWorkbook each set
	/// the other to the opposite value.
	/// </summary>
	public bool IsInManuals
	{
		get
		{
			return isInManuals;
		}
		set
		{
			isInManuals   = value;
			isInExercises = !value;
		}
	}

	public bool IsInExercises
	{
		get
		{
			return isInExercises;
		}
		set
		{
			isInExercises = value;
			isInWorkbook  = !value;
		}
	}

	public bool IsInWorkbook
	{
		get
		{
			return isInWorkbook;
		}
		set
		{
			isInWorkbook  = value;
			isInExercises = !value;
		}
	}

	public List<string> TeachersComments
	{
		get
		{
			return teachersComments;
		}
		set
		{
			teachersComments = value;
		}
	}

	/// <summary>
	/// Logs only the flags that are true, adding the book name for manual items and the completion
	/// date for workbook items.
	/// </summary>
	public void PrintInfo()
	{
		string log = "--------------------------------\n";
		log += "Exercise Info:\n";
		log += "FileName = " + ExerciseFileName + "\n";

		log += "Title = " + Title + "\n";
		log += "Path = " + Filepath + "\n";
		if(IsInManuals)
		{
			log += "IsInManuals = " + IsInManuals + "\n";
			log += "Book = " + BookName + "\n";
		}
		if(IsInExercises)
		{
			log += "IsInExercises = " + IsInExercises + "\n";
		}
		if(IsInWorkbook)
		{
			log += "IsInWorkbook = " + IsInWorkbook + "\n";
			log += "DateCompleted = " + DateTimeCompleted.ToString() + "\n";
		}
		log += "--------------------------------\n";

		Debug.Log(log);
	}
}
