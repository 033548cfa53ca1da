/*
 * Stores one manual's catalogue data, with -1 marking an unset ID and school year. Its folder path
 * is LocalUserPath followed by the ID, and the index page sits inside that folder, so ID 7 gives
 * LocalUserPath + "7/index.html".
 */
using System;
using UnityEngine;

[System.Serializable]
public class ManualItem
{
	private bool isDownloaded   = false;
	private bool isDownloadable = false;

	private int manualId = -1;

	private string title = string.Empty;

	private int schoolYear = -1;

	public ManualItem() {}

	public int ID
	{
		get
		{
			return manualId;
		}
		set
		{
			manualId = value;
		}
	}

	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			title = value;
		}
	}

	public int SchoolYear
	{
		get
		{
			return schoolYear;
		}
		set
		{
			schoolYear = value;
		}
	}

	public bool IsDownloaded
	{
		get
		{
			return isDownloaded;
		}
		set
		{
			isDownloaded = value;
		}
	}

	public bool IsDownloadable
	{
		get
		{
			return isDownloadable;
		}
		set
		{
			isDownloadable = value;
		}
	}

	public string PathToFolder
	{
		get
		{
			return SaveManager.Instance.LocalUserPath + manualId;
		}
	}

	public string IndexPagePath
	{
		get
		{
			return PathToFolder + "/index.html";
		}
	}
}
