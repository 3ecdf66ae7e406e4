using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;

/// <summary>
/// Hands out lines by type (0 background, 1 themes and the change-universe fan, 2 contents), each
/// made as its template makes it, and draws the background lines of the lines file.
/// </summary>
public class LineManager : JMonoSingleton<LineManager>
{
    [System.Serializable]
    public class BgLine
    {
        public Point start;
        public Point end;
    }

    public LineConnector[] lineTemplates;
    public string linesFile = "$data/lines.json";

    /// <summary>
    /// Opacity of the background lines: x for screen 0, y for screen 1.
    /// </summary>
    public Vector2 screenBgLinesOpacity = Vector2.one;
    public float fadeTime = 1f;

    private List<LineConnector> _usedLines = new List<LineConnector>();
    private Dictionary<LineConnector, int> _lineTypes = new Dictionary<LineConnector, int>();
    private List<LineConnector> _pool = new List<LineConnector>();
    private List<LineConnector> _bgLines = new List<LineConnector>();
    private List<GameObject> _bgPoints = new List<GameObject>();
    private float _bgLinesTime;

    public List<LineConnector> UsedLines
    {
        get { return _usedLines; }
    }

    void Start()
    {
        Load();
        StartCoroutine(RefreshBgLines());
    }

    public LineConnector PopLine(int type)
    {
        LineConnector template = lineTemplates[type];
        LineConnector line = _pool.Find(l => l != null && _lineTypes[l] == type);
        if (line != null)
        {
            _pool.Remove(line);
            // A reused line starts again with the template's settings.
            foreach (FieldInfo f in typeof(LineConnector).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                f.SetValue(line, f.GetValue(template));
            }
        }
        else
        {
            line = Instantiate(template);
            line.transform.SetParent(transform);
            _lineTypes[line] = type;
        }
        line.gameObject.SetActive(true);
        _usedLines.Add(line);
        return line;
    }

    public void PushLine(LineConnector line)
    {
        if (line == null || !_usedLines.Remove(line)) return;
        line.gameObject.SetActive(false);
        _pool.Add(line);
    }

    /// <summary>
    /// Reads the lines file and draws its background lines, in place of the ones drawn before.
    /// </summary>
    public void Load()
    {
        foreach (var line in _bgLines)
        {
            PushLine(line);
        }
        foreach (var point in _bgPoints)
        {
            Destroy(point);
        }
        _bgLines.Clear();
        _bgPoints.Clear();
        AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(linesFile), OnLinesLoaded);
    }

    void OnLinesLoaded(object o, int requestId)
    {
        var json = o as string;
        if (json == null) return;
        foreach (var pair in JsonConvert.DeserializeObject<BgLine[]>(json))
        {
            LineConnector line = PopLine(0);
            line.anchor = BgPoint(pair.start);
            line.target = BgPoint(pair.end);
            _bgLines.Add(line);
        }
        _bgLinesTime = Time.time;
    }

    Transform BgPoint(Point p)
    {
        var point = new GameObject("BgLinePoint");
        point.transform.SetParent(transform);
        point.transform.position = RenderManager.Instance.GetPosition(p);
        _bgPoints.Add(point);
        return point.transform;
    }

    /// <summary>
    /// Fades the background lines of one screen to value.
    /// </summary>
    public void Fade(int anchorIndex, float value)
    {
        DOTween.To(() => anchorIndex == 0 ? screenBgLinesOpacity.x : screenBgLinesOpacity.y, x =>
        {
            if (anchorIndex == 0) screenBgLinesOpacity.x = x;
            else screenBgLinesOpacity.y = x;
        }, value, fadeTime);
    }

    IEnumerator RefreshBgLines()
    {
        while (true)
        {
            // After the lines' own LateUpdate; lines made in this frame have not started yet.
            yield return new WaitForEndOfFrame();
            if (Time.time > _bgLinesTime)
            {
                foreach (var line in _bgLines)
                {
                    line.RefreshBgLine();
                }
            }
        }
    }
}
