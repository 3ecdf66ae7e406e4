/*
 * Plays a sequence of numbered image files as textures, driven by the caller's Update. Frames run
 * from minFrame up to but not including maxFrame. Init allocates storage, Reset picks the start
 * frame, and Play timestamps the start. Update then maps elapsed time to a frame index, wraps or
 * stops at the ends, and hands the loaded frame to CurrentImage and to every material in
 * materials. Frames are streamed into one reused texture, loaded all up front, or loaded on first
 * use into 1x1 placeholders. EndOfLoop is raised when playback stops or when it crosses a lead
 * threshold before the end.
 */
using System.IO;

using System.Collections.Generic;
using UnityEngine;

using System;

[System.Serializable]
public class VideoSequence
{
    public string FRAME_FORMAT = "D5";
    public string path;
    public int minFrame;
    public int maxFrame;
    public float fps = 25;
    public bool loop = true;
    public bool compressed;

    public enum LoadMode { Preload, JustInTime, Stream }
    public LoadMode loadMode;

    int _startFrame;

    [SerializeField]
    int _frame;
    public List<Material> materials;
    Texture2D _singleTextureToStreamTo;
    private Texture2D[] _preloadedSequence;

    Texture2D _currentImage;

    public bool backwards;

    /// <summary>
    /// Runs before minFrame is assigned, so both counters start at 0 until Reset or Play.
    /// </summary>
    public VideoSequence()
    {
        _frame = minFrame;
        _startFrame = minFrame;
    }

    public int CurrentFrame
    {
        get { return _frame; }
    }

    public Texture2D CurrentImage { get { return _currentImage; } }

    public Texture2D GetImage(int frameIndex)
    {
        // Negative indices count from the end: -1 is the last frame.
        int index = frameIndex < 0 ? frameIndex + _preloadedSequence.Length : frameIndex;

        // A width of 1 marks a placeholder that has not been loaded yet, since LoadImage resizes
        // the texture to the file's image.
        if (loadMode == LoadMode.JustInTime && _preloadedSequence[index].width == 1)
        {
            DoLoad(_preloadedSequence[index],  minFrame + index );
        }

        return _preloadedSequence[index];
    }

    public void Init()
    {
        // keep setting intact when runnnig in editor
        if (!Application.isEditor)
        {
            // Outside the editor, JustInTime is never selected here.
            loadMode = Main.Instance.settings.preload ? LoadMode.Preload : LoadMode.Stream;
        }
        
        // Storage is allocated once; later Init calls only reset.
        if (_singleTextureToStreamTo == null && _preloadedSequence == null)
        {
            if (loadMode == LoadMode.Stream)
            {
                _singleTextureToStreamTo = new Texture2D(1, 1);
            }
            else
            {
                Preload();
            }
        }

        Reset(backwards);
    }

    public void Reset(bool backwards)
    {
        this.backwards = backwards;
        // maxFrame is exclusive, so backwards playback starts at maxFrame - 1.
        _frame = backwards ? maxFrame - 1 : minFrame;

        LoadFrame();
    }

    public void Play()
    {
        _elapsed = 0;
        // Playback is timed from the frame that Reset or the previous Play left, not from
        // minFrame.
        _startFrame = _frame;
        LoadFrame();

        _playing = true;
    }

    public void Stop()
    {
        _playing = false;
    }

    // end of loop hook
    public Action EndOfLoop;

    float _elapsed;
    private bool _playing;

    public bool forceBlit;
    int _blit;
    Renderer _bRenderer;

    public int endOfLoopAheadFrameCount = 5;

    public void Update()
    {
        Blit();

        if (_playing)
        {
            _elapsed += Time.deltaTime;

            // With loop on, elapsed wraps by one pass length, e.g. 100 frames at 25 fps is 4
            // seconds.
            if (loop && _elapsed > (maxFrame - minFrame) / fps)
            {
                _elapsed -= (maxFrame - minFrame) / fps;
            }

            // e.g. start 10, elapsed 0.5 s, fps 25: tFrame is 12, so index is 22 forwards or -2
            // backwards before wrapping.
            int tFrame =  Mathf.FloorToInt(_elapsed * fps);
            int index = _startFrame + (backwards ? - tFrame : tFrame);

            if (!loop)
            {
                // Without loop, reaching the last frame, or the first when backwards, stops
                // playback and raises EndOfLoop once, then returns.
                if ((index >= maxFrame - 1 && !backwards) || (index <= minFrame && backwards))
                {
                    index = Mathf.Clamp(index, minFrame, maxFrame - 1);
                   
                    _playing = false;

                    if (EndOfLoop != null)
                    {
                        EndOfLoop();
                    }

                    return;
                }
            }

            // CYCLE
            while (index < minFrame)
            {
                index += maxFrame - minFrame;
            }

            while (index >= maxFrame)
            {
                index -= maxFrame - minFrame;
            }

            if (index != _frame)
            {
                // Fires only when the frame crosses the threshold, so once per pass. With maxFrame
                // 100 and a lead of 5, it fires on moving from below 94 to 94 or later.
                if (EndOfLoop != null && ((!backwards && _frame < maxFrame - 1 - endOfLoopAheadFrameCount && index >= maxFrame - 1 - endOfLoopAheadFrameCount) || (backwards && _frame > minFrame + endOfLoopAheadFrameCount && index <= minFrame + endOfLoopAheadFrameCount)))
                {
                    EndOfLoop();
                }

                _frame = index;
                LoadFrame();
            }

        }
    }

    void Blit()
    {
        if (!forceBlit)
        {
            return;
        }

        if (_bRenderer == null)
        {
            // Created once, with its own material copy.
            _bRenderer = GameObject.CreatePrimitive( PrimitiveType.Quad).GetComponent<Renderer>();

            _bRenderer.sharedMaterial = UnityEngine.Object.Instantiate( _bRenderer.sharedMaterial);
            _bRenderer.transform.Rotate( Vector3.up, 180);

        }

        // Each call shows the next preloaded frame on the quad, wrapping through the whole array.
        _bRenderer.sharedMaterial.mainTexture = _preloadedSequence[_blit];
        _blit = (_blit + 1) % _preloadedSequence.Length;
        
    }

    private void Preload()
    {
        if (_preloadedSequence != null) return;

        _preloadedSequence = new Texture2D[maxFrame - minFrame];

        for (int i = 0; i < _preloadedSequence.Length; i++)
        {
            // Placeholders are 1x1; in JustInTime mode they stay that way until first use.
            _preloadedSequence[i] = new Texture2D(1, 1, TextureFormat.ARGB32, false);

            if (loadMode == LoadMode.Preload)
            {
                DoLoad(_preloadedSequence[i], i + minFrame);

                if (compressed)
                {
                    // Compress(false) uses the faster, lower-quality compression.
                    _preloadedSequence[i].Compress(false);
                }
            }


        }
    }

    void LoadFrame()
    {
        if (_singleTextureToStreamTo != null)
        {
            // Stream mode reads the file again into the same texture on every frame change.
            DoLoad(_singleTextureToStreamTo, _frame);
            _currentImage = _singleTextureToStreamTo;

        }
        else if (_preloadedSequence != null)
        {
            if ( loadMode == LoadMode.JustInTime && _preloadedSequence[_frame - minFrame].width == 1)
            {
                DoLoad(_preloadedSequence[_frame - minFrame], _frame);

                if (compressed)
                {
                    _preloadedSequence[_frame - minFrame].Compress(false);
                }
            }

            _currentImage = _preloadedSequence[_frame - minFrame];
        }

        for (int i = 0; i < materials.Count; i++)
        {
            materials[i].mainTexture = _currentImage;
        }
    }

    void DoLoad(Texture2D t, int frame)
    {
        string resolvedPath = AssetLocator.ResolvePath(path.Replace("*", frame.ToString(FRAME_FORMAT)));
        if (File.Exists(resolvedPath))
        {
            t.LoadImage(File.ReadAllBytes(resolvedPath));
        }
        else
        {
            Debug.Log("not found:" + resolvedPath + "   path=" + path);
        }
    }
}
