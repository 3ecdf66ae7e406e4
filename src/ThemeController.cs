/*
 * Animates one theme's image node in the graph, taking its image from the theme's first content
 * and a pooled line back to its anchor. MoveIn moves it to its target, expands the line's arrows,
 * then fades and scales it in before starting a wiggle; the other moves stop the wiggle, and the
 * returns to idle restart it. MoveOut shrinks it back to the anchor, returns the line to the pool
 * and destroys the object. Return durations are divided by the display manager's per-anchor speed
 * multiplier.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

public class ThemeController : ImageItemController {

	public Action<int> OnSelect;
    Vector2 _idlePosition;
    LineConnector _line;
	public LineConnector Line { get{ return _line; } }

	void Start () {
		GetComponentInChildren<Button>().onClick.AddListener(OnClick);
	}

	public void InitTheme(Theme t, Vector3 targetPosition, Transform anchor, int anchorIndex, Action moveIn){
		// The theme needs at least one content, since its first one supplies the image; Theme.Init
		// adds three when the list is empty.
		Init(t.contentList[0], targetPosition, anchor, anchorIndex, moveIn);
		LocalizedText.SetTextKey(title, t.title);
	}

    protected override void OnEnable(){
        base.OnEnable();
        // The line exists only after MoveIn, so re-enabling before that skips the restore.
        if (_line != null)
            _line.RestoreTarget();
	}

	void OnClick(){
		// OnSelect must be assigned before the first click; it receives this node's theme index.
		OnSelect(this.themeIndex);
	}

	/// <summary>
	/// Total length of the MoveIn sequence. With defaults 1 + 0.5 + 1 = 2.5 seconds.
	/// </summary>
	public float CreationTime{
		get{
			return Timing.Settings.themeLineExtension + Timing.Settings.themePreScaleIn + Timing.Settings.themeScaleIn;
		}
	}

	public void MoveIn(){

		_line = LineManager.Instance.PopLine(1);
		_line.anchor = _anchor;
		_line.target = this.transform;
		transform.localScale = Vector3.zero;

		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(transform.DOLocalMove(_targetPosition, Timing.Settings.themeLineExtension));
        mySequence.AppendCallback(delegate () { _line.ExpandArrows(); });
        mySequence.AppendInterval(Timing.Settings.themePreScaleIn);
        // The fade starts from a callback so it runs alongside the following scale tween, both
        // lasting themeScaleIn.
        mySequence.AppendCallback(delegate () { FadeTo(1, Timing.Settings.themeScaleIn); });
        mySequence.Append(transform.DOScale(1, Timing.Settings.themeScaleIn));

        mySequence.AppendCallback(delegate () { AddWiggle(); });
	}

	public void MoveOut(){
        RemoveWiggle();

		Sequence mySequence = DOTween.Sequence();
		// With defaults and a multiplier of 2, the shrink takes 0.5 s and the move back 0.5 s.
		mySequence.AppendCallback(delegate(){ FadeTo(0, Timing.Settings.themeScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)); });
        mySequence.Append(transform.DOScale(0, Timing.Settings.themeScaleIn / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)));
        mySequence.Append(transform.DOLocalMove(_anchor.localPosition, Timing.Settings.themeLineExtension / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)));

        mySequence.AppendCallback(delegate () {
			LineManager.Instance.PushLine(_line);
			Destroy(this.gameObject);
		});
	}

	public void MoveIdleToBack(Vector3 position, int themeCount){
        RemoveWiggle();

        _idlePosition = transform.localPosition;
		transform.DOLocalMove(position, Timing.Settings.themeToBackground);
		FadeTo(0, Timing.Settings.themeToBackground);
		transform.DOScale(0.1f, Timing.Settings.themeToBackground);
		// Each background line's opacity goes to 1/(themeCount-1); with 5 themes that is 0.25.
		DOTween.To(()=> _line.lineOpacity , x => _line.lineOpacity = x, 1f / (themeCount - 1), Timing.Settings.themeToBackground);
	}

	public void MoveBackToIdle(){
        transform.DOLocalMove(_idlePosition, Timing.Settings.themeToBackground / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)).OnComplete(delegate(){ AddWiggle(); });

        FadeTo(1, Timing.Settings.themeToBackground / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
		transform.DOScale(1, Timing.Settings.themeToBackground / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
		DOTween.To(()=> _line.lineOpacity , x => _line.lineOpacity = x, 1f, Timing.Settings.themeToBackground / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex));
    }

	public void MoveToFront(Vector3 position, Vector2 sizeFitter, TweenCallback onFinished){

        RemoveWiggle();

		transform.DOLocalMove(position, Timing.Settings.themeToFront);
		// A positive sizeFitter.x fits the texture inside the box and keeps its ratio: a 1000x500
		// texture in 800x600 gets min(0.8, 1.2) = 0.8, so it becomes 800x400; otherwise
		// IMAGE_MULTIPLIER scales it.
		float multiplier = sizeFitter.x > 0 ? Mathf.Min(sizeFitter.x / _loadedTexture.width, sizeFitter.y / _loadedTexture.height) : IMAGE_MULTIPLIER;
		RectTransform rt = GetComponent<RectTransform>();
		DOTween.To(()=> rt.sizeDelta, x => rt.sizeDelta = x, multiplier * new Vector2(_loadedTexture.width, _loadedTexture.height), Timing.Settings.themeToFront).OnComplete(onFinished);
	}

	public void MoveFrontToIdle(Action callback){
		float multiplier = sizeFitter.x > 0 ? Mathf.Min(sizeFitter.x / _loadedTexture.width, sizeFitter.y / _loadedTexture.height) : IMAGE_MULTIPLIER;
		RectTransform rt = GetComponent<RectTransform>();
		DOTween.To(()=> rt.sizeDelta, x => rt.sizeDelta = x, multiplier * new Vector2(_loadedTexture.width, _loadedTexture.height), Timing.Settings.themeToFront);

        // Only the move's duration is divided by the multiplier; the resize uses the full
        // themeToFront time.
        transform.DOLocalMove(_targetPosition, Timing.Settings.themeToFront / GammeDisplayManager.Instance.TimeSpeedMultiplier(anchorIndex)).OnComplete(delegate () { AddWiggle(); if (callback != null) callback(); });
	}
}
