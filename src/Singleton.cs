using UnityEngine;

/// <summary>
/// Scene singleton: Instance is the scene's component of type T, inactive objects included.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>, new()
{
    private static T instance;

    /// <summary>
    /// The cached instance, looked up again once destroyed. Throws when none is in the scene.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>(true);
                if (instance == null)
                {
                    throw new SingletonNotInstanciatedException<T>();
                }
            }
            return instance;
        }
    }
}
