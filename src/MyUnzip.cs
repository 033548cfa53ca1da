using System.IO;

/// <summary>
/// Unzips a downloaded manual into its folder.
/// </summary>
public static class MyUnzip
{
    /// <summary>Unzips into the manual's PathToFolder, then deletes the zip.</summary>
    public static void UnzipManual(string zipPath, int manualId)
    {
        string folder = SaveManager.Instance.FindManualByID(manualId).PathToFolder;
        Boxit.Common.ZipUtil.Unzip(zipPath, folder, null);
        File.Delete(zipPath);
    }
}
