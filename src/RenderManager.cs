/*
 * Singleton for two side-by-side screens of 1920 by 540, 3840 wide in all. It converts
 * screen-pixel points into local coordinates centred between the screens and toggles a
 * click-blocking anchor per screen. It also fades darkening filters in behind chosen items,
 * cloning them from per-anchor templates, tracking them per item, and fading and destroying them
 * on removal. Every frame it copies the star intensities and the default filter opacity from
 * Main's settings.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class RenderManager : JMonoSingleton<RenderManager>
{
    public const int TOTAL_WIDTH = 3840;
    public const int SCREEN_WIDTH = 1920;
    public const int SCREEN_HEIGHT = 540;

    public UITouchable[] anchors;
    public Graphic[] filterTemplates;

    public Material starMaterial;
    public Material flowerStarMaterial;

    public Transform contentRoot;

    private Dictionary<Transform, Graphic> _filters = new Dictionary<Transform, Graphic>();

    public float filterFadeTime = 1f;
    public float filterDefaultAlpha = 0.8f;

    void Awake()
    {
        // Templates stay hidden in the scene; InsertFilter activates each clone.
        foreach (var t in filterTemplates)
            t.gameObject.SetActive(false);
    }

    void Update()
    {
        starMaterial.SetFloat("_StarIntensity", Main.Instance.settings.starIntensity);
        flowerStarMaterial.SetFloat("_StarIntensity", Main.Instance.settings.flowerStarIntensity);

        filterDefaultAlpha = Main.Instance.settings.screenDarkeningFilterOpacity;
    }

    public void EnableClicksOnScreen(int screenIndex, bool state)
    {
        // The logic is inverted: an enabled anchor catches raycasts and blocks clicks, so enabling
        // clicks means disabling the anchor.
        anchors[screenIndex].enabled = !state;
    }

    public bool IsClickEnabled(int screenIndex)
    {
        return !anchors[screenIndex].enabled;
    }

    public Vector3 GetPosition(Point position, int screenIndex)
    {
        // Screens are indexed from 0, and y points up from the vertical middle. For example, point
        // (0,0) on screen 0 gives (-1920, 270), and the centre of screen 1, (960,270), gives (960,
        // 0).
        return new Vector3(screenIndex * SCREEN_WIDTH - SCREEN_WIDTH + position.x, SCREEN_HEIGHT / 2 - position.y, 0f);
    }

    public Vector3 GetPosition(Point position)
    {
        // Takes a point measured across the full 3840 width; this gives the same result as passing
        // screen 0 to the overload above.
        return new Vector3(position.x - SCREEN_WIDTH, SCREEN_HEIGHT / 2 - position.y, 0f);
    }

    public Vector3 GetScreenCenter(int screenIndex)
    {
        return GetPosition(new Point(SCREEN_WIDTH / 2, SCREEN_HEIGHT / 2), screenIndex);
    }

    public void InsertFilter(Transform item, int anchorIndex, Action onClick = null, float alpha = -1)
    {
        var graphic = Instantiate(filterTemplates[anchorIndex]);
        graphic.gameObject.SetActive(true);
        graphic.transform.SetParent(item.parent);
        // Taking the item's sibling index places the filter just before the item, so it draws
        // behind the item and over earlier siblings.
        graphic.transform.SetSiblingIndex(item.GetSiblingIndex());
        graphic.transform.localPosition = Vector3.zero;
        graphic.transform.localScale = Vector3.one;

        // The default alpha of -1, like any negative value, selects filterDefaultAlpha.
        float targetAlpha = alpha >= 0 ? alpha : filterDefaultAlpha;

        graphic.color = new Color(0, 0, 0, 0);
        graphic.DOFade(targetAlpha, filterFadeTime);

        // Filters are keyed by the item so RemoveFilter can find them.
        _filters[item] = graphic;

        if (onClick != null)
        {
            // An optional Button makes the darkened area clickable, with no visual transition.
            var b = graphic.gameObject.AddComponent<Button>();
            b.onClick.AddListener (() => onClick());
            b.transition = Selectable.Transition.None;
        }
    }

    public void RemoveFilter(Transform item)
    {
        if (item != null && _filters.ContainsKey(item))
        {
            var g = _filters[item];
            _filters.Remove(item);
            // The entry is removed at once, while the graphic fades out and is destroyed when the
            // fade completes. Turning off raycastTarget stops it from catching clicks during the
            // fade.
            g.DOFade(0, filterFadeTime).OnComplete(() => Destroy(g.gameObject));
            g.raycastTarget = false;
        }
    }
}
