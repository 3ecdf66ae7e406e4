// Stand-in for the video player plug-in (MediaPlayerCtrl). Decoding video is a renderer's work and is
// not rebuilt: Load reads the MP4 file's own header for its duration (mvhd) and picture size (the
// video track's tkhd), gives the targets a blank texture of that size, and plays on the game clock.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class MediaPlayerCtrl : MonoBehaviour
{
    public delegate void VideoEnd();
    public delegate void VideoFirstFrameReady();

    public bool m_bAutoPlay = true;
    public bool m_bLoop;
    public GameObject[] m_TargetMaterial;

    public VideoEnd OnEnd;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    int _duration, _width, _height;
    float _seek;
    bool _loaded, _playing, _firstFrameReady;

    public int GetDuration() => _duration;
    public int GetSeekPosition() => Mathf.FloorToInt(_seek);
    public int GetVideoWidth() => _width;
    public int GetVideoHeight() => _height;

    public void Load(string url)
    {
        string path = url.StartsWith("file://") ? url.Substring("file://".Length) : url;
        _loaded = _playing = _firstFrameReady = false;
        _seek = 0;
        try
        {
            var data = File.ReadAllBytes(path);
            long timescale = 0, duration = 0;
            ReadBoxes(data, 0, data.Length, ref timescale, ref duration);
            if (timescale <= 0 || _width <= 0 || _height <= 0) throw new InvalidDataException("no movie or video track header");
            _duration = (int)(duration * 1000 / timescale);
        }
        catch (Exception e)
        {
            Debug.LogError("MediaPlayerCtrl: can't load " + url + ": " + e.Message);
            return;
        }
        _loaded = true;
        foreach (var target in m_TargetMaterial ?? new GameObject[0])
        {
            var texture = new Texture2D(_width, _height) { name = Path.GetFileName(path) };
            var raw = target.GetComponent<RawImage>();
            if (raw != null) raw.texture = texture;
            var renderer = target.GetComponent<Renderer>();
            if (renderer != null) renderer.material.mainTexture = texture;
        }
        _playing = m_bAutoPlay;
    }

    static uint U32(byte[] d, int p) => (uint)(d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3]);
    static long U64(byte[] d, int p) => (long)((ulong)U32(d, p) << 32 | U32(d, p + 4));

    /// <summary>Walks the boxes; true when a video handler (hdlr 'vide') stands among them.</summary>
    bool ReadBoxes(byte[] d, int start, int end, ref long timescale, ref long duration)
    {
        int trackWidth = 0, trackHeight = 0;
        bool video = false;
        for (int p = start; p + 8 <= end;)
        {
            long size = U32(d, p);
            string type = System.Text.Encoding.ASCII.GetString(d, p + 4, 4);
            int header = 8;
            if (size == 1) { size = U64(d, p + 8); header = 16; }
            else if (size == 0) size = end - p;
            if (size < header || p + size > end) throw new InvalidDataException("bad box at byte " + p);
            int body = p + header, boxEnd = (int)(p + size);
            switch (type)
            {
                case "moov": case "trak": case "mdia":
                    video |= ReadBoxes(d, body, boxEnd, ref timescale, ref duration);
                    break;
                case "mvhd":
                    bool v1 = d[body] == 1;
                    timescale = U32(d, body + (v1 ? 20 : 12));
                    duration = v1 ? U64(d, body + 24) : U32(d, body + 16);
                    break;
                case "tkhd":
                    int at = body + (d[body] == 1 ? 88 : 76);
                    trackWidth = (int)(U32(d, at) >> 16);
                    trackHeight = (int)(U32(d, at + 4) >> 16);
                    break;
                case "hdlr":
                    video |= System.Text.Encoding.ASCII.GetString(d, body + 8, 4) == "vide";
                    break;
            }
            p = boxEnd;
        }
        // A track box: its header gives the size when its handler is the video one.
        if (trackWidth > 0 && (video || _width == 0)) { _width = trackWidth; _height = trackHeight; }
        return video;
    }

    void Update()
    {
        if (!_loaded || !_playing) return;
        if (!_firstFrameReady)
        {
            _firstFrameReady = true;
            if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
            return;
        }
        // The position grows by Time.deltaTime, so it slows or stops along with Time.timeScale. A
        // real video decoder keeps to its own clock, whatever the time scale is.
        _seek += Time.deltaTime * 1000f;
        if (_seek >= _duration)
        {
            if (m_bLoop) _seek = _duration > 0 ? _seek % _duration : 0;
            else
            {
                _seek = _duration;
                _playing = false;
                if (OnEnd != null) OnEnd();
            }
        }
    }
}
