using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;


/// <summary>
/// Serialize and Deserialize files to and from files or Arrays of bytes
/// Removes the need to reference UnityEngine
/// </summary>
public class EasySerializer
{
    /// <summary>
    /// Serializes the object to a file
    /// </summary>
    /// <param name="serializableObject">Object to serialize.</param>
    /// <param name="filePath">The file path to serialize to.</param>
    public static void SerializeObjectToFile(System.Object serializableObject, string filePath)
    {
        // This runs on every call so the variable is set before the formatter is used, whichever
        // method runs first.
        SetEnvironmentVariables();
        BinaryFormatter bf = new BinaryFormatter();
        // FileMode.Create truncates an existing file, so each call replaces the whole content.
        using (Stream saveFile = File.Open(filePath, FileMode.Create))
        {
            bf.Binder = new VersionDeserializationBinder();
            bf.Serialize(saveFile, serializableObject);
        }
    }

    /// <summary>
    /// Deserialies an array of bytes from a file
    /// </summary>
    /// <returns>The deserialized object</returns>
    /// <param name="filePath">The file path to deserialize from.</param>
    public static object DeserializeObjectFromFile(string filePath)
    {
        if (!File.Exists(filePath))
            return null;

        SetEnvironmentVariables();

        Stream saveFile = null;
        try
        {
            // The catch covers a file removed between the existence check and the open. Other IO
            // errors still propagate.
            saveFile = File.Open(filePath, FileMode.Open);
        }
        catch (FileNotFoundException)
        {
            return null;
        }
        BinaryFormatter bf = new BinaryFormatter();
        bf.Binder = new VersionDeserializationBinder();
        using (saveFile)
        {
            return bf.Deserialize(saveFile);
        }
    }

    #region Internal Static Functions

    static void SetEnvironmentVariables()
    {
        Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
    }

    #endregion
    #region Helper Variables

    #endregion
}

/// <summary>
/// Used to bind the deserialized object to the version of the assembly loaded
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
    /// <summary>
    /// Binds to type.
    /// </summary>
    /// <returns>The to type.</returns>
    /// <param name="assemblyName">Assembly name.</param>
    /// <param name="typeName">Type name.</param>
    public override System.Type BindToType(string assemblyName, string typeName)
    {
        if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName))
        {
            Type typeToDeserialize = null;

            // The stored assembly name is replaced by the running assembly's, so saved types
            // resolve by type name against the assembly loaded now.
            assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;

            typeToDeserialize = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            return typeToDeserialize;
        }

        return null;
    }
}
