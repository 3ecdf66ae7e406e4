using UnityEngine;

/// <summary>
/// Base of the project's behaviours: logging that names the object it comes from.
/// </summary>
public class JMonoBehaviour : MonoBehaviour
{
    public void JLog(string text)
    {
        Debug.Log(name + ": " + text);
    }
}
