using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// File helpers for exercises and manuals: titles, keys, copies and deletes.
/// </summary>
public static class IOOperations
{
    static readonly Regex titleRegex = new Regex("<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    /// <summary>The key a page's state is stored under: its file name without extension.</summary>
    public static string GetHTMLExerciseKey(string path)
    {
        return Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>The page's &lt;title&gt;, else the fallback, else the file name without extension.</summary>
    public static string GetHtmlTitle(string path, string fallback)
    {
        try
        {
            if (File.Exists(path))
            {
                Match match = titleRegex.Match(File.ReadAllText(path));
                string title = match.Success ? WebUtility.HtmlDecode(match.Groups[1].Value).Trim() : string.Empty;
                if (title.Length > 0)
                {
                    return title;
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Couldn't read title of " + path + " - " + e.Message);
        }
        return GetNonHtmlTitle(path, fallback);
    }

    /// <summary>The fallback, else the file name without extension.</summary>
    public static string GetNonHtmlTitle(string path, string fallback)
    {
        return fallback ?? Path.GetFileNameWithoutExtension(path);
    }

    /// <summary>Copies a file into a folder (created if needed), keeping its name.</summary>
    public static bool CopyFileInto(string file, string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("Couldn't copy " + file + " into " + folder + " - " + e.Message);
            return false;
        }
    }

    /// <summary>Copies a folder itself, recursively, into the target ("a/communs/" into "t" gives "t/communs/").</summary>
    public static bool CopyFolderInto(string folder, string target)
    {
        folder = folder.TrimEnd('/', '\\');
        if (!Directory.Exists(folder))
        {
            return false;
        }
        try
        {
            string destination = Path.Combine(target, Path.GetFileName(folder));
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(folder))
            {
                File.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }
            foreach (string sub in Directory.GetDirectories(folder))
            {
                if (!CopyFolderInto(sub, destination))
                {
                    return false;
                }
            }
            return true;
        }
        catch (Exception e)
        {
            Debug.Log("Couldn't copy " + folder + " into " + target + " - " + e.Message);
            return false;
        }
    }

    /// <summary>Copies a page with the communs/ and medias/ folders beside it, when present.</summary>
    public static bool CopyHTMLInto(string htmlFile, string targetFolder)
    {
        if (!CopyFileInto(htmlFile, targetFolder))
        {
            return false;
        }
        string source = Path.GetDirectoryName(Path.GetFullPath(htmlFile));
        foreach (string name in new[] { "communs", "medias" })
        {
            string folder = Path.Combine(source, name);
            if (Directory.Exists(folder) && !CopyFolderInto(folder, targetFolder))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Deletes a folder recursively, or a file.</summary>
    public static void DeleteFileOrFolder(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
        else if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    /// <summary>The folder of a "file://" URL or a plain path.</summary>
    public static string GetCurrentPathToThisFolder(string urlOrPath)
    {
        if (urlOrPath.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
        {
            urlOrPath = new Uri(urlOrPath).LocalPath;
        }
        return Path.GetDirectoryName(urlOrPath);
    }
}
