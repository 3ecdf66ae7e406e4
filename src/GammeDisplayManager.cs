using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu of product lines and one product-line display per screen: it opens, switches and closes
/// the displays and holds the menu's countdown while one is open.
/// </summary>
public class GammeDisplayManager : JMonoSingleton<GammeDisplayManager>
{
    public ThemeController themeTemplate;
    public ContentController contentTemplate;
    public TitleController titleTemplate;
    public ChangeUniverseController changeButton;
    public OptionsController optionsTemplate;
    public Button backButton;
    public SlideShowController slideShowTemplate;
    public bool enableLanguageSwitchButton = true;

    /// <summary>
    /// gammes[i].gammeIndex == i.
    /// </summary>
    public GammeController[] gammes;

    public Timing Time = new Timing();

    private GammeDisplayController[] _displays = new GammeDisplayController[2];
    private RawImage[] _glitteringFlowers = new RawImage[2];
    private bool[] _closing = new bool[2];

    void Update()
    {
        bool displayOpen = false;
        for (int i = 0; i < _displays.Length; i++)
        {
            if (_displays[i] != null)
            {
                displayOpen = true;
                if (!_closing[i])
                {
                    _displays[i].UpdateTimer();
                }
            }
        }
        // An open display holds the menu's countdown, so only its own timeout closes that screen.
        if (displayOpen)
        {
            Main.ResetTimer(null);
        }
    }

    public void Show()
    {
        foreach (var gamme in gammes)
        {
            // A line still fading out is switched off and on, so that it fades back in.
            gamme.gameObject.SetActive(false);
            gamme.gameObject.SetActive(true);
        }
        for (int i = 0; i < _displays.Length; i++)
        {
            RenderManager.Instance.EnableClicksOnScreen(i, true);
        }
        Main.ResetTimer(Main.Instance.ShowVideo);
    }

    public void Hide()
    {
        for (int i = 0; i < _displays.Length; i++)
        {
            if (_displays[i] != null && !_closing[i])
            {
                Close(i, null);
            }
        }
        foreach (var gamme in gammes)
        {
            if (gamme.gameObject.activeSelf)
            {
                gamme.FadeOut();
            }
        }
    }

    public void StartDisplay(int gammeIndex, int anchorIndex)
    {
        var display = new GammeDisplayController(gammeIndex, anchorIndex);
        // This copy is ours: it is destroyed once the display has closed.
        display.glitteringFlowerBackground = gammes[gammeIndex].Flower.CreateGlitteringFlower(anchorIndex);
        _glitteringFlowers[anchorIndex] = display.glitteringFlowerBackground;
        _displays[anchorIndex] = display;
    }

    public bool IsSlotAvailable(int anchorIndex)
    {
        return _displays[anchorIndex] == null;
    }

    /// <summary>
    /// Closes the screen's display; then another product line opens on that screen, or, for the
    /// display's own line, the screen goes back to the menu.
    /// </summary>
    public void SwitchDisplay(int nextGamme, int anchorIndex)
    {
        var display = _displays[anchorIndex];
        if (display == null || _closing[anchorIndex]) return;
        Close(anchorIndex, () =>
        {
            if (nextGamme != display.ProductLineIndex)
            {
                StartDisplay(nextGamme, anchorIndex);
            }
            else
            {
                foreach (var gamme in gammes)
                {
                    if (gamme.anchorIndex == anchorIndex)
                    {
                        gamme.gameObject.SetActive(true);
                    }
                }
                RenderManager.Instance.EnableClicksOnScreen(anchorIndex, true);
            }
        });
    }

    void Close(int anchorIndex, Action then)
    {
        _closing[anchorIndex] = true;
        _displays[anchorIndex].Dispose().AppendCallback(() =>
        {
            _displays[anchorIndex] = null;
            _closing[anchorIndex] = false;
            if (_glitteringFlowers[anchorIndex] != null)
            {
                Destroy(_glitteringFlowers[anchorIndex].gameObject);
            }
            if (then != null)
            {
                then();
            }
        });
    }

    public void TimerReset(int anchorIndex)
    {
        if (_displays[anchorIndex] != null)
        {
            _displays[anchorIndex].TimerReset();
        }
    }

    public float TimeSpeedMultiplier(int anchorIndex)
    {
        return _displays[anchorIndex] != null ? _displays[anchorIndex].timeSpeedMultiplier : 1f;
    }
}
