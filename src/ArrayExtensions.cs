using System;

/// <summary>
/// Helpers on arrays.
/// </summary>
public static class ArrayExtensions
{
    /// <summary>Index of value in the array, -1 when absent.</summary>
    public static int GetIndexOf(this string[] array, string value, bool ignoreCase)
    {
        StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        for (int i = 0; i < array.Length; i++)
        {
            if (string.Equals(array[i], value, comparison))
            {
                return i;
            }
        }
        return -1;
    }
}
