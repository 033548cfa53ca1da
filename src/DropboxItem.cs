/*
 * Plain data holders for a Dropbox folder tree: a folder keeps lists of subfolders and files, and
 * both types build PathName with System.IO.Path.Combine.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class DropboxDir
{
    public string Path = string.Empty;
    public string Name = string.Empty;

    public List<DropboxDir> Dirs = new List<DropboxDir>();
    public List<DropboxFile> Files = new List<DropboxFile>();

    /// <summary>
    /// Combines with the platform separator, so Path "Docs" and Name "a.txt" give "Docs/a.txt" on
    /// Unix systems.
    /// </summary>
    public string PathName { get { return System.IO.Path.Combine(Path, Name); } }

    public void PopulateMe()
    {
    }
}

public class DropboxFile
{
    public string Path = string.Empty;
    public string Name = string.Empty;

    public string PathName { get { return System.IO.Path.Combine(Path, Name); } }

    public DropboxFile(string Path)
    {
    }
}
