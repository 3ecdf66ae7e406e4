using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads local files and calls back before returning, so that what one Awake loads is in place
/// before any Start reads it. A file that can't be read is reported with a null.
/// </summary>
public class AssetLoader : JMonoSingleton<AssetLoader>
{
    public delegate void OnLoaded(object o, int requestId);

    private int _requestId;

    public void LoadString(string path, OnLoaded callback)
    {
        int requestId = ++_requestId;
        string text = null;
        try
        {
            text = File.ReadAllText(path);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't load " + path + ": " + e.Message);
        }
        callback(text, requestId);
    }

    public void LoadImage(string path, OnLoaded callback)
    {
        int requestId = ++_requestId;
        Texture2D texture = new Texture2D(2, 2);
        try
        {
            if (!texture.LoadImage(File.ReadAllBytes(path)))
            {
                throw new InvalidDataException("not a PNG or JPEG image");
            }
            texture.name = Path.GetFileName(path);
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't load image " + path + ": " + e.Message);
            Destroy(texture);
            texture = null;
        }
        callback(texture, requestId);
    }

    public void Release(Texture texture)
    {
        Destroy(texture);
    }
}
