using UnityEngine;

/// <summary>
/// The one T in the scene, found on first use and found again once that one is destroyed. Where the
/// scene has none, one is made on a new GameObject.
/// </summary>
public class JMonoSingleton<T> : JMonoBehaviour where T : JMonoSingleton<T>
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return _instance;
        }
    }
}
