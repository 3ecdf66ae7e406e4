using System.IO;
using UnityEngine;

/// <summary>
/// Turns the paths of the settings and data files into file paths: "$data" stands for the data
/// folder, and any other relative path is taken inside it too.
/// </summary>
public static class AssetLocator
{
    public const string DATA = "$data";

    public static string ResolvePath(string path)
    {
        if (path.StartsWith(DATA))
        {
            path = path.Substring(DATA.Length).TrimStart('/', '\\');
        }
        else if (Path.IsPathRooted(path))
        {
            return path;
        }
        return Path.Combine(Application.streamingAssetsPath, path);
    }
}
