using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Writes and reads objects as XML files.
/// </summary>
public static class Saver
{
    public static void SaveToDisk<T>(string path, T obj)
    {
        string folder = Path.GetDirectoryName(Path.GetFullPath(path));
        Directory.CreateDirectory(folder);
        using (StreamWriter writer = new StreamWriter(path))
        {
            new XmlSerializer(typeof(T)).Serialize(writer, obj);
        }
    }

    public static T LoadFromDisk<T>(string path)
    {
        using (StreamReader reader = new StreamReader(path))
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
