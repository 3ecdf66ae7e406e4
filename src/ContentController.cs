/*
 * Drives a content tile that reports clicks as (themeIndex, contentIndex) through OnSelect. It
 * appears either by MoveIn, growing from zero toward _targetPosition with a new pooled line from
 * _anchor, or by InitFromTheme, taking over a theme tile's place, look and line in one step.
 * MoveOut undoes whichever entry was used. MoveToFront and MoveFromFront raise the tile to the top
 * of its siblings and back. Exit and return durations are divided by the anchor's speed
 * multiplier.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ContentController : ImageItemController
{
	public const float FADE_TIME = 1f;
	
	public Vector3 centerPos;
	public Vector3 frontPos;

	public System.Action<int, int> OnSelect;
	public TitleController parentTitle;
    private Vector3 _idlePosition;
    private bool _wasCreatedFromTheme;
    private LineConnector _themeLine;

    private int _siblingIndex;

	void Start()
	{
		GetComponentInChildren<Button>().onClick.AddListener(OnClick);
	}

	public void OnClick()
	{
		OnClickCallback();
	}

	private void OnClickCallback()
	{
		if (OnSelect != null)
		{
			OnSelect(themeIndex, contentIndex);
		}
	}

    /// <summary>
    /// Retargets the theme's existing line instead of popping one, so _themeLine stays null and
    /// OnDestroy returns nothing to the pool for this tile.
    /// </summary>
    public void InitFromTheme(ThemeController t, string contentTitle)
    {
        anchorIndex = t.anchorIndex;
        _wasCreatedFromTheme = true;
        transform.localPosition = t.transform.localPosition;
        rawImage.color = t.rawImage.color;
        rawImage.texture = t.rawImage.texture;
        GetComponent<RectTransform>().sizeDelta = t.GetComponent<RectTransform>().sizeDelta;
        _group.alpha = 1;
        LocalizedText.SetTextKey(base.title, contentTitle);
        _content = t.Content;
        _targetPosition = t.transform.localPosition;
        t.Line.ChangeTarget(transform);

        AddWiggle();
    }

    /// <summary>
    /// _idlePosition records the starting point that MoveOut returns to. The fade takes a tenth of
    /// the scale time: with contentScaleIn 1 s the tile is opaque after 0.1 s while still growing.
    /// </summary>
    public void MoveIn(System.Action callback)
	{
        _themeLine = LineManager.Instance.PopLine(2);
        _themeLine.anchor = _anchor;
        _themeLine.target = transform;
        
        _idlePosition = transform.localPosition;
        transform.localScale = Vector3.zero;

        transform.DOLocalMove(_targetPosition, Timing.Settings.contentScaleIn);
        FadeTo(1, Timing.Settings.contentScaleIn / 10);
        transform.DOScale(1, Timing.Settings.contentScaleIn).OnComplete(() => {
            AddWiggle();
            if (callback != null)
                callback();
        });
	}

	/// <summary>
	/// MoveIn tiles shrink, fade and slide back before being destroyed. Theme-created tiles hide at
	/// once and are destroyed after the same delay.
	/// </summary>
	public void MoveOut()
	{
        if (!_wasCreatedFromTheme)
        {
            RemoveWiggle();
            // Example: contentScaleIn 1 and a multiplier of 2 give 0.5 s.
            transform.DOLocalMove(_idlePosition, Timing.Settings.contentScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
            FadeTo(0, Timing.Settings.contentScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
            transform.DOScale(0, Timing.Settings.contentScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)).OnComplete(() => {
                Destroy(gameObject);
            });
        }
        else
        {
            var seq = DOTween.Sequence();
            seq.AppendInterval(Timing.Settings.contentScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
            // Runs immediately, outside the sequence, so the tile vanishes before the delay.
            _group.alpha = 0;
            seq.AppendCallback(() => {
                rawImage.texture = null;
                Destroy(gameObject);
            });
        }
	}

    /// <summary>
    /// Returns the line popped in MoveIn to the pool.
    /// </summary>
    private void OnDestroy()
    {
        if (_themeLine != null)
        {
            LineManager.Instance.PushLine(_themeLine);
        }
    }

	public void MoveToFront(Vector3 position, TweenCallback onFinished)
	{
        RemoveWiggle();
        transform.DOLocalMove(position, Timing.Settings.contentToFront).OnComplete(onFinished);
		RenderInFront(true);
	}

    /// <summary>
    /// Draw order is restored only when the move ends, so the tile stays on top while travelling
    /// back.
    /// </summary>
    public void MoveFromFront(System.Action callback)
    {
        transform.DOLocalMove(_targetPosition, Timing.Settings.contentToFront / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)).OnComplete(() => {
            RenderInFront(false);
        });

        transform.DOScale(1, Timing.Settings.contentToFront / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)).OnComplete(() => {
            AddWiggle();
            if (callback != null)
                callback();
        });
    }

	/// <summary>
	/// Remembers the sibling index before raising the tile and puts it back at that index later.
	/// </summary>
	private void RenderInFront(bool state)
	{
		if (state)
		{
			_siblingIndex = transform.GetSiblingIndex();
			transform.SetAsLastSibling();
		}
		else
		{
			transform.SetSiblingIndex(_siblingIndex);
		}
	}
}
