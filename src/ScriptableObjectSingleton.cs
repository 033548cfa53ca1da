/*
 * Keeps the first constructed ScriptableObject of type T as a static instance that callers read
 * through instance and test with Exist.
 */
using UnityEngine;

public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObject
{
    private static T m_instance;

    public ScriptableObjectSingleton()
    {
        // Later constructions leave the stored instance unchanged, so instance stays null until
        // one is built.
        if (ScriptableObjectSingleton<T>.m_instance == null)
        {
            ScriptableObjectSingleton<T>.m_instance = (this as T);
        }
    }

    public static T instance
    {
        get
        {
            return ScriptableObjectSingleton<T>.m_instance;
        }
    }

    public static bool Exist
    {
        get
        {
            return ScriptableObjectSingleton<T>.m_instance != null;
        }
    }
}
