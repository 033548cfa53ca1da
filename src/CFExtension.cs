using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System;

public static class CFExtension
{
    public const string WEB = "Web";
    public const string WORD = "Word";
    public const string LIBRE_OFFICE = "Libre Office";
    public const string GEOGEBRA = "GeoGebra";
    public const string ARCHIVE = "Archive";
    public const string PDF = "PDF";

    public static List<string> webExtensions;
    public static List<string> wordExtensions;
    public static List<string> libreExtensions;
    public static List<string> pdfExtensions;
    public static List<string> geogebraExtensions;
    public static List<string> archiveExtensions;

    public static Dictionary<string, List<string>> extensionsLists;

    public static List<Regex> ignoreList;

	static CFExtension()
	{
        webExtensions = new List<string> { ".html", ".htm" };
        wordExtensions = new List<string> { ".doc", ".docx", ".docm" };
        libreExtensions = new List<string> { ".odt", ".ods", ".odp", ".odg", ".odf" };
        pdfExtensions = new List<string> { ".pdf" };
        geogebraExtensions = new List<string> { ".ggb", ".ggt" };
        archiveExtensions = new List<string> { ".zip" };

        extensionsLists = new Dictionary<string, List<string>>() {
        { WEB, webExtensions },
        { WORD, wordExtensions},
        { LIBRE_OFFICE, libreExtensions},
        { PDF, pdfExtensions},
        { GEOGEBRA, geogebraExtensions},
        { ARCHIVE, archiveExtensions}
        };

        // The patterns are unanchored except for index, so they match anywhere in the full path.
        // Any file ending in index.html is hidden, and so is any path containing "~$".
        ignoreList = new List<Regex>{
            new Regex("reglages_locaux\\.html"),
            new Regex("print\\.html"),
            new Regex(".*index.html$"),
            new Regex("~\\$.*")
        };
  	}

    /// <summary>
    /// Returns bool shows if its allowed to display
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsAllowedFile(this string path)
    {
        for (int i = 0; i< ignoreList.Count; i++)
        {
            if (ignoreList[i].IsMatch(path))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns a bool of whether the item is an allowed filetype for turning
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
   public  static bool IsAllowedExtension(this string path)
    {
        // The match is case-sensitive and includes the dot, so ".PDF" or a name with no extension
        // is not allowed.
        path = Path.GetExtension(path);
        return webExtensions.Contains(path) || wordExtensions.Contains(path) || libreExtensions.Contains(path) || geogebraExtensions.Contains(path) || archiveExtensions.Contains(path) || pdfExtensions.Contains(path);
    }

    /// <summary>
    /// Returns a bool of whether the item is a webpage type
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsWebPath(this string path)
    {
        return webExtensions.Contains(Path.GetExtension(path));
    }

    /// <summary>
    /// Returns a bool of whether the item is a Word type document.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsWordPath(this string path)
    {
        return wordExtensions.Contains(Path.GetExtension(path));
    }

    /// <summary>
    /// Returns a bool of whether the item is a Libre Office type document.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsLibreOfficePath(this string path)
    {
        return libreExtensions.Contains(Path.GetExtension(path));
    }

    /// <summary>
    /// Returns a bool of whether the item is a GeoGebra type file.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsGeoGebraPath(this string path)
    {
        return geogebraExtensions.Contains(Path.GetExtension(path));
    }
    /// <summary>
    /// Returns a bool of whether the item is a zip Archive.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsArchivePath(this string path)
    {
        return archiveExtensions.Contains(Path.GetExtension(path));
    }
    /// <summary>
    /// Returns a bool of whether the item is a pdf file.
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static bool IsPdfPath(this string path)
    {
        return pdfExtensions.Contains(Path.GetExtension(path));
    }

    /// <summary>
    /// Returns a combined list of allowed extensions
    /// Optionally filter the combination of extensions by the extensions array
    /// </summary>
    /// <param name="extensions"></param>
    /// <returns></returns>
    public static List<string> GetLists(string[] extensions = null)
    {
        List<string> extList = new List<string>();

        // A null filter returns every group listed here. Named groups are added in this fixed
        // order whatever order the filter gives.
        if (extensions == null || extensions.GetIndexOf(WEB, false) != -1)
        {
            extList.AddRange(webExtensions);
        }
        if (extensions == null || extensions.GetIndexOf(WORD, false) != -1)
        {
            extList.AddRange(wordExtensions);
        }
        if (extensions == null || extensions.GetIndexOf(LIBRE_OFFICE, false) != -1)
        {
            extList.AddRange(libreExtensions);
        }
        if (extensions == null || extensions.GetIndexOf(PDF, false) != -1)
        {
            extList.AddRange(pdfExtensions);
        }
        if (extensions == null || extensions.GetIndexOf(GEOGEBRA, false) != -1)
        {
            extList.AddRange(geogebraExtensions);
        }
        if (extensions == null || extensions.GetIndexOf(ARCHIVE, false) != -1)
        {
            extList.AddRange(archiveExtensions);
        }
        return extList;
    }
}
