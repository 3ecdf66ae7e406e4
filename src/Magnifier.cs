/*
 * Shows an animated magnifier over an image. FadeIn and FadeOut scale and fade its border and
 * tooltip, and each LateUpdate writes the circle's position and size relative to imageToZoom into
 * a per-instance material as _Scale.
 */
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

public class Magnifier : MonoBehaviour
{
    public Text title;
    public Text tooltip;
    public RawImage icon;
    public RawImage circle;
    public RawImage border;
    public RawImage imageToZoom;
    public Color tint;
    public float inTime;
    public float inScale = .5f;
    public float inAlpha = .2f;
    public float tooltipInTime;
    public float outTime;

    Material _material;
    Vector4 _scale;
    private void Awake()
    {
        // Cloning the material keeps tint and _Scale separate for each magnifier. The initial
        // _Scale is read once, and LateUpdate overwrites all four components.
        _material = Instantiate( circle.material);
        circle.material = _material;
        _scale = _material.GetVector("_Scale");
    }

    public void FadeIn()
    {
        // A fade-out still running must not shrink or switch off the magnifier once it is back.
        transform.DOKill();
        tooltip.DOKill();
        border.DOKill();
        gameObject.SetActive(true);
        GetComponent<CanvasGroup>().alpha = 1;

        _material.color = tint;

        transform.localScale = inScale * Vector3.one;

        border.color = new Color(1, 1, 1, inAlpha);
        tooltip.color = new Color(1, 1, 1, 0);

        transform.DOScale(1, inTime);

        // The border fades in first, then the tooltip.
        Sequence s = DOTween.Sequence();
        s.Append(border.DOFade(1, inTime));
        s.Append(tooltip.DOFade(1, tooltipInTime));
    }

    public void FadeOut()
    {
        transform.DOScale(inScale, outTime);

        tooltip.DOFade(0, outTime);
        // The object is deactivated only when the border fade ends.
        border.DOFade(inAlpha, outTime).OnComplete(() => {
            gameObject.SetActive(false);
        });

    }

    private void LateUpdate()
    {
        // difference between center of zoom area and center of circle;
        Vector3 diffCircle = imageToZoom.transform.InverseTransformPoint(circle.transform.position);

        // x and y are the circle centre as a fraction of the image size plus 0.5; e.g. 50 units
        // right of the pivot on a 200-wide image gives 0.75. z and w are the circle's scaled size
        // over the image size; e.g. scale 1, circle 100, image 400 gives 0.25.
        _scale.x = .5f + diffCircle.x / imageToZoom.rectTransform.sizeDelta.x;
        _scale.y = .5f + diffCircle.y / imageToZoom.rectTransform.sizeDelta.y;
        _scale.z = transform.localScale.x * circle.rectTransform.sizeDelta.x / imageToZoom.rectTransform.sizeDelta.x;
        _scale.w = transform.localScale.y * circle.rectTransform.sizeDelta.y / imageToZoom.rectTransform.sizeDelta.y;

        _material.SetVector("_Scale", _scale);
    }
}
