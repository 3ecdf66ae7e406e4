using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// The layout file: the grids of themes (level 1) and contents (level 2), the place of each product
/// line on the menu and the change-universe button.
/// </summary>
public class LayoutGridManager : JMonoSingleton<LayoutGridManager>
{
    [System.Serializable]
    public class LayoutFile
    {
        public LayoutGrid[] grids;
        public LayoutGamme[] gammes;
        public Point changeUniverseButton;
    }

    public string layoutFile = "$data/layout.json";

    public LayoutGrid[] grids;
    public LayoutGamme[] gammes;
    public Point changeUniverseButton;

    void Awake()
    {
        // Read here because GammeController.Start asks for it.
        Load();
    }

    public void Load()
    {
        AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(layoutFile), OnLoaded);
    }

    void OnLoaded(object o, int requestId)
    {
        var data = JsonConvert.DeserializeObject<LayoutFile>(o as string);
        grids = data.grids;
        gammes = data.gammes;
        changeUniverseButton = data.changeUniverseButton;
    }

    /// <summary>
    /// The grid of that level with exactly count image positions, else the first of that level with
    /// more, else null.
    /// </summary>
    public LayoutGrid Layout(int level, int count)
    {
        LayoutGrid larger = null;
        foreach (var grid in grids)
        {
            if (grid.level != level) continue;
            if (grid.imagePositions.Length == count) return grid;
            if (larger == null && grid.imagePositions.Length > count) larger = grid;
        }
        return larger;
    }

    public LayoutGamme LayoutGamme(int gammeIndex)
    {
        return gammes[gammeIndex];
    }
}
