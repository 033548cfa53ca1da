using System;

/// <summary>
/// A string wrapped for JsonUtility, to get it JSON-escaped.
/// </summary>
[Serializable]
public struct JsonString
{
    public string value;
}
