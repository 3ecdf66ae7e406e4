/*
 * Fades a CanvasGroup's alpha with DOTween and keeps its interactable flag in step with the fade.
 * The group starts invisible, can fade in on enable, and becomes clickable only when a fade to
 * exactly 1 completes.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class FadeController : JMonoBehaviour
{
	public bool neverClickable;
	public float fadeInOnEnable;

	public CanvasGroup Group
	{
        get { return _group; }
    }
	protected CanvasGroup _group;

    private Tweener _tweener;
    private float _targetValue;
    private TweenCallback _onFinishedAction;

	protected virtual void Awake()
	{
		_group = GetComponent<CanvasGroup>();
		if (_group != null) _group.alpha = 0f;
	}

	protected virtual void OnEnable()
	{
		// If no CanvasGroup was found earlier, the lookup is retried before any fade-in.
		if (_group == null) Awake();
		if (fadeInOnEnable > 0) FadeTo(1f, fadeInOnEnable);
	}

	public void FadeTo(float value, float time, TweenCallback action=null)
	{
		if (_group != null)
		{
			// Killing the running tween means the newest call wins, with its own target and
			// callback.
			if (_tweener != null) _tweener.Kill();
            _targetValue = value;
			_onFinishedAction = action;
			_tweener = DOTween.To(() => _group.alpha, x => _group.alpha = x, value, time)
				.OnComplete(OnFadeFinished);
            // Any fade below 0.95 cuts interactivity at once; only OnFadeFinished can restore it.
            if (value < 0.95f)
            {
                _group.interactable = false;
            }
        }
		else if (action != null)
		{
			// Without a group there is nothing to animate, so the callback runs immediately.
			action();
		}
	}

    void OnFadeFinished()
    {
        // The comparison is exact, so a fade to 0.99 ends non-interactable.
        _group.interactable = !this.neverClickable && _targetValue == 1;
        if (_onFinishedAction != null)
        {
            _onFinishedAction();
        }
    }

    public virtual void Dispose()
    {
        FadeTo(0f, 1f, 
			() => 
			{
				UnityEngine.Object.Destroy(this.gameObject);
			}
		);
    }
}
