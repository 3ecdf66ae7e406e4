/*
 * Runs a product-line tile for one anchor. At Start it places itself and a separate title from the
 * layout grid, claims the matching flower as its child and fades in. A first click on an unhovered
 * flower highlights it and repeats the click after 0.5 s. A click on a hovered flower fades out
 * the other tiles of the same anchor and plays the flower transition, then starts the gamme
 * display. Update drops a highlight after 1.5 s and keeps Main's timer reset while one is shown.
 * Re-enabling a tile fades it back in and restores clicks and highlighting after gammeFadeIn + 0.5
 * s.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GammeController : MonoBehaviour
{
    public int gammeIndex;
    private Button _clickableArea;
    public int anchorIndex;

    public LayoutGamme layout;
    private CanvasGroup _group;
    private TitleController _title;
    private GammeController[] _items;
    private Tweener _fade;

    private FlowerInteraction _flower;
    public FlowerInteraction Flower { get { return _flower; } }

    private float _highlightedTimer;
    private bool _isHighLighted;
    private bool _highLightEnabled;
    private float _highlightedFullTime = 1.5f;

    /// <summary>
    /// Unity calls OnEnable before Start, when _items is still null, so the first fade-in comes
    /// from the explicit call at the end of Start.
    /// </summary>
    private void OnEnable()
    {
        if (_items == null) return;
        // A fade-out still running must not switch the line off once it is back.
        if (_fade != null) _fade.Kill();

        var seq = DOTween.Sequence();
        seq.AppendCallback(() => { FadeTo(1, Timing.Settings.gammeFadeIn); });
        seq.AppendInterval(Timing.Settings.gammeFadeIn + 0.5f);
        seq.AppendCallback(() => { _clickableArea.enabled = true; HighLightEnabled = true; });

        Main.ResetTimer(null);
    }

    private void Start()
    {
        // Gathers every tile in the scene; OnClick filters them by anchor.
        _items = GameObject.FindObjectsOfType<GammeController>();

        _group = GetComponent<CanvasGroup>();
        if (_clickableArea == null)
        {
            _clickableArea = GetComponent<Button>();
        }
        if (_clickableArea == null)
        {
            _clickableArea = GetComponentInChildren<Button>();
        }

        if (_clickableArea == null)
        {
            Debug.LogError("Panel requires a clickable area, Button component");
        }

        layout = LayoutGridManager.Instance.LayoutGamme(gammeIndex);

        transform.localPosition = RenderManager.Instance.GetPosition(layout.position, anchorIndex);
        GetComponent<RectTransform>().sizeDelta = new Vector2(layout.size.x, layout.size.y);

        _clickableArea.onClick.AddListener(OnClick);

        // The title is a sibling, not a child, so the tile's CanvasGroup does not fade it; FadeTo
        // fades it separately.
        _title = Instantiate(GammeDisplayManager.Instance.titleTemplate);
        _title.neverClickable = true;
        _title.anchorIndex = anchorIndex;
        _title.Group.blocksRaycasts = false;
        _title.SetNameForDebug("Title_" + gammeIndex);

        _title.transform.SetParent(transform.parent);
        _title.transform.localScale = Vector3.one;

        LocalizedText.SetTextKey(_title.title, ContentDesc.Instance.desc.productLineList[gammeIndex].GetTitle());
        LocalizedText.SetTextKey(_title.subTitle, ContentDesc.Instance.desc.productLineList[gammeIndex].GetSubTitle());
        _title.transform.localPosition = RenderManager.Instance.GetPosition(layout.titlePosition, anchorIndex);

        // If several free flowers match, the last one wins; a flower already under another tile is
        // taken. If none matches, _flower stays null and the reparenting below throws.
        var flowers = FindObjectsOfType<FlowerInteraction>();
        foreach (var f in flowers)
        {
            var holder = f.transform.parent.GetComponent<GammeController>();
            if (f.settings.gammeId == gammeIndex && (holder == null || holder == this))
            {
                _flower = f;
            }
        }

        _flower.transform.SetParent(transform);
        _flower.anchorIndex = anchorIndex;

        // Keeps the flower's height but centres it horizontally and in depth on the tile.
        Vector3 newPos = _flower.transform.localPosition;
        newPos.x = 0;
        newPos.z = 0;
        _flower.transform.localPosition = newPos;

        // Fades in from fully transparent.
        _group.alpha = 0;
        OnEnable();
    }

    /// <summary>
    /// The countdown runs only while highlighted. At 60 fps the 1.5 s timer ends after about 90
    /// frames.
    /// </summary>
    void Update ()
    {
        if (_highLightEnabled && _isHighLighted)
        {
            Main.ResetTimer(null);
        }

        if (_highlightedTimer > 0f && _isHighLighted)
        {
            _highlightedTimer -= Time.deltaTime;
            if (_highlightedTimer <= 0)
            {
                HighLight(false);
            }
        }
    }

    /// <summary>
    /// Both branches need a free display slot for this anchor; otherwise the click does nothing.
    /// Either branch first turns off clicks on this anchor's screen.
    /// </summary>
    void OnClick()
    {
        if (_flower.Hover && GammeDisplayManager.Instance.IsSlotAvailable(anchorIndex))
        {
            RenderManager.Instance.EnableClicksOnScreen(anchorIndex, false);

            foreach(var gamme in _items)
            {
                if (gamme != this && gamme.anchorIndex == anchorIndex)
                {
                    gamme.HighLightEnabled = false;
                    gamme.FadeOut();
                }
            }

            _flower.DoTransition(OnTransitionFinished);
            _title.FadeTo(0, Timing.Settings.gammeFadeIn, null);
            _clickableArea.enabled = false;
        }
        else if (!_flower.Hover && GammeDisplayManager.Instance.IsSlotAvailable(anchorIndex))
        {
            RenderManager.Instance.EnableClicksOnScreen(anchorIndex, false);

            var seq = DOTween.Sequence();

            HighLight(true);
            seq.AppendInterval(0.5f);
            // Re-enters OnClick; if the highlight made the flower hovered, the first branch runs.
            seq.AppendCallback(() => { OnClick(); });
        }
    }

    void OnTransitionFinished()
    {
        HighLightEnabled = false;
        GammeDisplayManager.Instance.StartDisplay(gammeIndex, anchorIndex);
    }

    public void FadeOut()
    {
        FadeTo(0, Timing.Settings.gammeFadeIn, () => { gameObject.SetActive(false); });
    }

    /// <summary>
    /// The group is interactable only when fading to full opacity. Without a group the callback
    /// runs at once.
    /// </summary>
    private void FadeTo(float value, float time, TweenCallback action = null)
    {
        if (_group != null)
        {
            // Stops the previous fade so its completion cannot undo this one.
            if (_fade != null) _fade.Kill();
            _fade = DOTween.To(() => { return _group.alpha; }, x => { _group.alpha = x; }, value, time).OnComplete(action);
            _group.interactable = (value == 1);
        }
        else if (action != null)
        {
            action();
        }

        _title.FadeTo(value, time, null);
    }

    public bool HighLightEnabled
    {
        get { return _highLightEnabled; }

        set
        {
            // Turns off the highlight before disabling it.
            if (value == false)
            {
                // HighLight ignores calls while disabled, so it is briefly enabled to let the
                // reset through.
                _highLightEnabled = true;
                HighLight(false);
            }

            _highLightEnabled = value;
            _isHighLighted = false;
        }
    }

    /// <summary>
    /// Turning the highlight on restarts the 1.5 s timer even if it is already on; the flower is
    /// notified only when the state changes.
    /// </summary>
    public void HighLight(bool state)
    {
        if (_flower == null)
            return;
        if (!_highLightEnabled)
            return;

        if (state)
        {
            _highlightedTimer = _highlightedFullTime;
        }
        else
        {
            _highlightedTimer = 0;
        }

        if (_isHighLighted != state)
        {
            _isHighLighted = state;
            _flower.OnHover(_isHighLighted);
        }
    }
}
