/*
 * Drives one flower on a UI canvas: a looping video fills the flower image, hovering grows the
 * image and then fades in a magnifier, and a transition started while hovered cross-fades to a
 * second video that moves toward a render anchor. Start copies sizes, paths and frame ranges from
 * settings into the two VideoSequence objects and starts the loop. After that, Update advances
 * both sequences every frame and copies their current frames into the images. _hover and
 * _transitioned gate the calls: hover changes are ignored during a transition, and a transition
 * starts only after the hover-in tween has finished. When the transition video ends, the flower is
 * reset and its parent hidden before the caller's callback runs.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using System;

public class FlowerInteraction : MonoBehaviour
{
    public RawImage flower;
    public FlowerSetting settings;
    public float inTime;
    public Magnifier magnifier;
    public float transitionCrossFadeTime = .1f;
    public RawImage transition;
    public VideoSequence vLoop;
    public VideoSequence vTransition;
    public Vector3 translationTimeAndDelay;

    /// <summary>
    /// _hover turns true or false only when the size tween finishes, so it reports the settled
    /// state rather than the requested one. _transitioned blocks hover changes from the start of
    /// FadeToTransition until its video ends.
    /// </summary>
    bool _hover, _transitioned;

    public bool Hover
    {
        get { return _hover; }
    }

    public int anchorIndex;

    public Material baseMaterial, noiseMaterial;

    private void Awake()
    {
        transition.material = baseMaterial;
        flower.material = baseMaterial;
        magnifier.GetComponent<CanvasGroup>().alpha = 0;
        transition.gameObject.SetActive(false);
        transition.material = baseMaterial;
    }

    private void Start()
    {
        vLoop.forceBlit = Main.Instance.settings.forceUlpoadToVram;
        vTransition.forceBlit = Main.Instance.settings.forceUlpoadToVram;

        transition.rectTransform.sizeDelta = new Vector2(settings.transitionSize, RenderManager.SCREEN_HEIGHT);
        transition.transform.localPosition = new Vector3(settings.offsetX, settings.offsetY);
        flower.rectTransform.sizeDelta = settings.loopSize * Vector2.one;
        vLoop.path = settings.loopPath;
        vLoop.minFrame = settings.loopStart;
        vLoop.maxFrame = settings.loopEnd;

        vTransition.path = settings.transitionPath;
        vTransition.minFrame = settings.transitionStart;
        vTransition.maxFrame = settings.transitionEnd;

        LocalizedText.SetTextKey(magnifier.title, settings.name);
        magnifier.tint = JTypeParsing.ParseColor(settings.color);

        magnifier.transform.localPosition = new Vector3(settings.magnifier_x, settings.magnifier_y, -.01f);

        InitVideo();
    }

    public void Update()
    {
        UpdateVideo();

        // Setting testImg makes one glittering copy at testAnchor on the next frame. The flag is
        // cleared first, so each set yields exactly one copy.
        if (testImg)
        {
            testImg = false;
            CreateGlitteringFlower(testAnchor);
        }
    }

    /// <summary>
    /// Because _hover changes only when a tween completes, a repeated DoHover(true) while the grow
    /// tween is still running restarts that tween from the current size.
    /// </summary>
    public void DoHover(bool state)
    {
        if (!_transitioned)
        {
            if (state && !_hover)
            {
                HoverIn();
            }
            else if (!state && _hover)
            {
                HoverOut();
            }
        }
    }

    /// <summary>
    /// Ignored unless the hover-in tween has completed; the callback then runs after the transition
    /// video ends.
    /// </summary>
    public void DoTransition(Action callback)
    {
        if (_hover)
        {
            FadeToTransition(callback);
        }
    }

    public void OnHover(bool state)
    {
        if (state != _hover && !_transitioned)
        {
            if (state)
            {
                HoverIn();
            }
            else
            {
                HoverOut();
            }
        }
    }

    Tweener _fade;

    void HoverIn()
    {
        _transitioned = false;

        if (_fade != null)
        {
            // Killing without completing skips the old tween's OnComplete, so a half-finished
            // hover-out never sets _hover false after a hover-in has started.
            _fade.Kill(false);
        }
        _fade = DOTween.To(() => { return flower.rectTransform.sizeDelta; }, x => flower.rectTransform.sizeDelta = x, settings.hoverSize * Vector2.one, inTime).OnComplete(() => {
            _hover = true;
            magnifier.FadeIn();
        });
    }

    void HoverOut()
    {
        _transitioned = false;

        magnifier.FadeOut();

        if (_fade != null)
        {
            _fade.Kill(false);
        }
        _fade = DOTween.To(() => { return flower.rectTransform.sizeDelta; }, x => flower.rectTransform.sizeDelta = x, settings.loopSize * Vector2.one, inTime).OnComplete(() => {
            _hover = false;
        });
    }

    Vector3 _transitionDefaultLocalPosition = Vector3.zero;

    void FadeToTransition(Action callback)
    {
        _transitioned = true;

        magnifier.FadeOut();

        // The transition image fades in over transitionCrossFadeTime and only then is the flower
        // hidden, so the two overlap during the cross-fade.
        transition.gameObject.SetActive(true);
        transition.color = new Color(1, 1, 1, 0);
        transition.DOFade(1, transitionCrossFadeTime).OnComplete(() => {
            flower.gameObject.SetActive(false);
        });

        vTransition.Reset(false);
        // With a lead of zero, EndOfLoop is not raised frames early; it fires at the last frame.
        vTransition.endOfLoopAheadFrameCount = 0;
        vTransition.EndOfLoop = () =>
        {
            transition.gameObject.SetActive(false);
            transition.transform.localPosition = _transitionDefaultLocalPosition;

            Color c = transition.color;
            c.a = 0;
            transition.color = c;

            _transitioned = false;

            flower.gameObject.SetActive(true);
            flower.rectTransform.sizeDelta = settings.loopSize * Vector2.one;
            
            _hover = false;

            // The parent is deactivated and its CanvasGroup alpha zeroed, so whatever re-enables
            // it must also restore the alpha.
            transform.parent.gameObject.SetActive(false);

            transform.parent.GetComponent<CanvasGroup>().alpha = 0;

            if (callback != null)
            {
                callback();
            }
        };
        vTransition.Play();

        // Zero marks a position not yet captured. It is taken before the move below starts, so
        // EndOfLoop can put the image back for the next transition.
        if (_transitionDefaultLocalPosition == Vector3.zero)
        {
            _transitionDefaultLocalPosition = transition.transform.localPosition;
        }

        Sequence s = DOTween.Sequence();
        // x is the delay before the move and y is its duration; the target is the world position
        // of the anchor at anchorIndex.
        s.AppendInterval(translationTimeAndDelay.x);
        s.Append(transition.transform.DOMove(RenderManager.Instance.anchors[anchorIndex].transform.position, translationTimeAndDelay.y));
    }

    public bool immediateBack;

    public RawImage CreateGlitteringFlower(int anchorIndex)
    {
        // The copy is placed under the grandparent, so deactivating this object's parent does not
        // hide it.
        RawImage r = Instantiate(transition);

        r.transform.SetParent(transform.parent.parent);
        r.material = noiseMaterial;
        r.color = Color.white;

        r.transform.position = RenderManager.Instance.anchors[anchorIndex].transform.position;
        r.transform.localScale = transition.transform.localScale;

        r.gameObject.SetActive(true);

        // GetImage(-1) returns the transition's last frame. It reads the preloaded frame array, so
        // vTransition must have been initialised in a mode that builds that array.
        r.texture = vTransition.GetImage(-1);

        return r;
    }

    public int testAnchor;
    public bool testImg;

    void InitVideo()
    {
        vLoop.Init();
        vLoop.Play();

        vTransition.Init();
    }

    void UpdateVideo()
    {
        vLoop.Update();
        vTransition.Update();

        flower.texture = vLoop.CurrentImage;
        transition.texture = vTransition.CurrentImage;

        // The magnifier circle shows the same loop frame as the flower.
        magnifier.circle.texture = vLoop.CurrentImage;
    }
}
