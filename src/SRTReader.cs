using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>
/// Reads an SRT subtitle file and gives the cue on screen at a time in milliseconds.
/// </summary>
public class SRTReader
{
    struct Cue
    {
        public int start;
        public int end;
        public string text;
    }

    static readonly Regex TIMING = new Regex(@"(\d+):(\d+):(\d+)[,.](\d+)\s*-->\s*(\d+):(\d+):(\d+)[,.](\d+)");

    private List<Cue> _cues = new List<Cue>();

    public SRTReader(string path)
    {
        string[] blocks = Regex.Split(File.ReadAllText(path).Replace("\r", "").Trim(), @"\n\s*\n");
        foreach (string block in blocks)
        {
            string[] lines = block.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Match m = TIMING.Match(lines[i]);
                if (!m.Success) continue;
                _cues.Add(new Cue
                {
                    start = Milliseconds(m, 1),
                    end = Milliseconds(m, 5),
                    text = string.Join("\n", lines, i + 1, lines.Length - i - 1).Trim()
                });
                break;
            }
        }
    }

    static int Milliseconds(Match m, int group)
    {
        Func<int, int> g = i => int.Parse(m.Groups[group + i].Value);
        return ((g(0) * 60 + g(1)) * 60 + g(2)) * 1000 + g(3);
    }

    /// <summary>
    /// The text of the cue on screen at that time, or null between cues.
    /// </summary>
    public string Read(int positionMs)
    {
        foreach (Cue cue in _cues)
        {
            if (positionMs >= cue.start && positionMs < cue.end)
                return cue.text;
        }
        return null;
    }
}
