/*
 * Video panel built on MediaController: at Start it attaches a player, loads the video and its
 * subtitles for the current language, and on the first frame fits its rect to the video's aspect
 * before fading in. When the video ends it runs onReduce and shrinks if enlarged, calling onExit
 * once the shrink finishes, or calls onExit directly. Each frame it resets the display manager's
 * timer for its anchor, fills the progress bar and shows the subtitle for the current position.
 */
using UnityEngine;
using System.IO;
using UnityEngine.UI;
using DG.Tweening;

public class VideoPanelController : MediaController {
    MediaPlayerCtrl _video;
    public Image progress;
    public Text srtText;
    public bool showProgress = true;
    SRTReader _srt;

    public string CurrentSubtitles
    {
        get {
            if(_srt != null)
                return _srt.Read(_video.GetSeekPosition());
            return null;

        }
    }

	public override  void Start () {

        _video = gameObject.AddComponent<MediaPlayerCtrl>();
        _video.m_bAutoPlay = true;
        _video.m_TargetMaterial = new GameObject[] { img.gameObject };

        LoadSrt();
        // Subtitles reload whenever the language changes; OnDestroy removes this handler.
        LocalizationManager.Instance.OnLanguageChanged += LoadSrt;

        _video.Load("file://" + AssetLocator.ResolvePath("$data/" + path));
        _video.OnVideoFirstFrameReady += delegate () {
            var rt = GetComponent<RectTransform>();
            var myRatio = rt.sizeDelta.x / rt.sizeDelta.y;
            var vidRatio = _video.GetVideoWidth() * 1f / _video.GetVideoHeight();
            // Fits inside the current rect: a 16:9 video in a square panel keeps the width and
            // scales the height by 1/1.78, about 0.56.
            if (vidRatio <= myRatio)
                rt.sizeDelta = new Vector2(rt.sizeDelta.x * vidRatio / myRatio, rt.sizeDelta.y);
            else
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y * myRatio / vidRatio);

            _group.DOFade(1, fadeTime);

            if (enlargeOnStart)
                Enlarge();
        };
        _video.OnEnd += delegate()
        {
            if (_enlarged)
            {
                if (onReduce != null)
                    onReduce();
                Enlarge(onExit);
            }
            else if (onExit != null)
                onExit();
        };
        progress.fillAmount = 0;
        // Registration with RenderManager happens only after the player and its handlers are set
        // up.
        base.Start();
    }

    void LoadSrt()
    {
        string path = AssetLocator.ResolvePath("$data/" + this.path);
        // The subtitle file sits next to the video as name_language.srt; for example clip.mp4
        // becomes clip_en.srt. If no such file exists, no subtitles are shown.
        path = path.Substring(0, path.LastIndexOf('.')) + "_" + LocalizationManager.Instance.currentLanguage[anchorIndex] + ".srt";
        _srt = File.Exists(path) ? new SRTReader(path) : null;
        if(srtText != null)
            srtText.fontSize = Main.Instance.settings.subtitlesFontSize;
    }

    void Update()
    {
        GammeDisplayManager.Instance.TimerReset(anchorIndex);

        if (progress != null)
        {
            progress.transform.parent.gameObject.SetActive(showProgress);
            if (showProgress)
                if (_video != null && _video.GetDuration() > 0)
                    progress.fillAmount = _video.GetSeekPosition() * 1f / _video.GetDuration();
        }

        if (srtText != null)
        {
            srtText.text = CurrentSubtitles;
        }
    }

    void OnDestroy()
    {
        LocalizationManager.Instance.OnLanguageChanged -= LoadSrt;
    }
}
