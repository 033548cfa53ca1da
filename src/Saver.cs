/*
 * Writes a T as XML to a path and reads one back; one shared lock keeps these calls from running
 * at the same time within the process.
 */
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Writes and reads objects as XML files, one thread at a time.
/// </summary>
public static class Saver
{
    private static readonly object sync = new object();

    public static void SaveToDisk<T>(string path, T obj)
    {
        lock (sync)
        {
            // Without GetFullPath, a bare name like "save.xml" gives an empty folder name, which
            // CreateDirectory rejects.
            string folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            using (StreamWriter writer = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
            }
        }
    }

    public static T LoadFromDisk<T>(string path)
    {
        lock (sync)
        {
            using (StreamReader reader = new StreamReader(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
