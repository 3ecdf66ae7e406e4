/*
 * Base for media panels on a CanvasGroup: the panel starts invisible, registers its transform and
 * Exit handler with RenderManager at its anchor, and toggles between normal and enlarged size.
 * Enlarge flips the state and scales either to fill the screen height or back to 1, fading out at
 * the end of a shrink. Exit runs onReduce, then toggles through Enlarge with onExit as the
 * completion callback.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using System;

[RequireComponent(typeof(CanvasGroup))]
public class MediaController : MonoBehaviour {
	public RawImage img;
    public Button exitButton;
    protected CanvasGroup _group;

	public string path;

    public int anchorIndex;

    public Action onReduce;
    public Action onExit;

    public bool enlargeOnStart;
    public float fadeTime = 0.5f;
    public float enlargeTime = 1f;


    protected bool _enlarged;

	public virtual void Awake () {
        _group = GetComponent<CanvasGroup>();
        _group.alpha = 0;
        exitButton.onClick.AddListener(Exit);
        exitButton.gameObject.SetActive(false);
	}

    public virtual void Start()
    {
        RenderManager.Instance.InsertFilter(transform, anchorIndex, Exit);
    }

    void Exit()
    {
        if (onReduce != null)
            onReduce();
        Enlarge(onExit);
    }

    public void Enlarge(Action callback = null)
    {
        _enlarged = !_enlarged;
		exitButton.gameObject.SetActive (_enlarged);
        StartCoroutine(DoEnlarge(callback ));
    }

    IEnumerator DoEnlarge(Action callback = null)
    {
		float scale = 1f;
        if (_enlarged)
        {
			RectTransform rt = GetComponent<RectTransform>();
			// The panel may have no height in its first frames, and dividing by zero would give an
			// infinite scale, so it waits.
			while (rt.sizeDelta.y == 0f){
				Debug.Log("Waiting for Video panel to be ready");
				yield return new WaitForEndOfFrame();
			}
			scale = RenderManager.SCREEN_HEIGHT / GetComponent<RectTransform>().sizeDelta.y;
        }
        else
        {
            Sequence mySeq = DOTween.Sequence();
            // The fade is timed to end with the shrink: with defaults it waits 0.5 s, then fades
            // for 0.5 s during the 1 s scale.
            mySeq.AppendInterval(enlargeTime - fadeTime);
            mySeq.AppendCallback(delegate () { _group.DOFade(0, fadeTime); });
        }
        transform.DOScale(scale, enlargeTime).OnComplete(delegate () { if (callback != null) callback(); });
        yield return new WaitForEndOfFrame();
    }

    public void Dispose()
    {
        RenderManager.Instance.RemoveFilter(transform);
        _group.DOFade(0, fadeTime).OnComplete(delegate () { Destroy(this.gameObject); });
    }
}
