/*
 * Drives one product line's display on one screen anchor through two levels. First it shows a
 * title with its themes laid out around it. When a theme is picked, that theme's contents replace
 * the themes, and a picked content opens a slide show. SelectTheme and SelectContent start the
 * move animations, and the completion callbacks chain into CreateLevel2 and CreateSlideShow; the
 * Dispose methods run the same steps in reverse. Clicks on the anchor's screen are switched off
 * when a transition starts and switched back on in its final callback. _selectedTheme and
 * _selectedContent hold -1 when nothing is picked, and each selection handler restarts the
 * inactivity timer.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GammeDisplayController
{
    /// <summary>
    /// Dispose sets timeSpeedMultiplier to this value and resets it to 1 after the root is
    /// destroyed.
    /// </summary>
    private const float CLOSE_SPEED_MULTIPLIER = 2f;

    private ProductLine _data;
    private TitleController _title;
    private OptionsController _options;
    private Transform _root;
    /// <summary>
    /// Passed to RenderManager for positions, click enabling and filters, and to LineManager for
    /// its fades.
    /// </summary>
    private int _anchorIndex;
    private int _productLineIndex;
    private CountDownTimer _timer;

    /// <summary>
    /// Filled in creation order with themeIndex equal to the list position, so code can index it
    /// directly with _selectedTheme.
    /// </summary>
    private List<ThemeController> _themeList = new List<ThemeController>();
    /// <summary>
    /// Shared cursor advanced by each CreateNextTheme call that CreateLevel1's sequence schedules.
    /// </summary>
    private int _createThemeIndex;
    private ChangeUniverseController _changeUniverse;
    private Button _backButton;
    /// <summary>
    /// Holds the same controllers, in content order, as _contentList. It is rebuilt on each
    /// CreateLevel2, while _contentList is cleared and refilled.
    /// </summary>
    private List<ContentController> _contentControllers;

    /// <summary>
    /// Cursor for DisposeLevel1; Dispose resets it to 0 so themes leave in creation order.
    /// </summary>
    private int _disposeThemeIndex;
    public RawImage glitteringFlowerBackground;
    private List<ContentController> _contentList = new List<ContentController>();
    private SlideShowController _slideShow;

    private int _selectedTheme = -1;
    private int _selectedContent = -1;

    public float timeSpeedMultiplier = 1f;

    public int ProductLineIndex
    {
        get { return _productLineIndex; }
    }

    /// <summary>
    /// Clicks stay disabled until the last callback of CreateLevel1 turns them back on.
    /// </summary>
    public GammeDisplayController(int productLineIndex, int anchorIndex)
    {
        RenderManager.Instance.EnableClicksOnScreen(anchorIndex, false);

        _productLineIndex = productLineIndex;
        _anchorIndex = anchorIndex;
        _root = new GameObject("ProductLine_" + (productLineIndex + 1)).transform;
        _root.SetParent(RenderManager.Instance.contentRoot);
        _root.localPosition = Vector3.zero;
        _root.localScale = Vector3.one;
        _data = ContentDesc.Instance.desc.productLineList[productLineIndex];
		
        CreateTitle();
        CreateLevel1();
        TimerReset();
		
        // The line fade for this anchor is set to 0 here and returned to 1 near the end of
        // Dispose.
        LineManager.Instance.Fade(anchorIndex, 0f);
    }

    /// <summary>
    /// Builds and returns a sequence so the caller can follow its progress. If a theme is open it
    /// exits and waits 3 s, then moves the themes out one by one, waits 2 s, removes the title and
    /// restores the lines, and destroys the root 0.5 s later. Most intervals are divided by the
    /// manager's speed multiplier; with a multiplier of 2 the first wait becomes 1.5 s.
    /// </summary>
    public Sequence Dispose()
    { 
        timeSpeedMultiplier = CLOSE_SPEED_MULTIPLIER;
        _changeUniverse.Dispose();
        if (_slideShow != null)
            _slideShow.Dispose();
        var seq = DOTween.Sequence();
        if (_selectedTheme >= 0)
        {
            ExitTheme();
            seq.AppendInterval(3f / GammeDisplayManager.Instance.TimeSpeedMultiplier(_anchorIndex));
        }

        _disposeThemeIndex = 0;
        for (int i = 0; i < _themeList.Count; i++)
        {
            // The callback ignores i; each call moves _disposeThemeIndex forward by one theme.
            seq.AppendCallback(() =>
            {
                DisposeLevel1();
            });
            seq.AppendInterval(Timing.Settings.themeCreationInterval / GammeDisplayManager.Instance.TimeSpeedMultiplier(_anchorIndex));
		}
		
        seq.AppendInterval(2f / GammeDisplayManager.Instance.TimeSpeedMultiplier(_anchorIndex));
		seq.AppendCallback(() =>
		{
			_title.Dispose();
			LineManager.Instance.Fade(_anchorIndex, 1f);
		});

		// This last wait is not scaled by the speed multiplier.
		seq.AppendInterval(0.5f);
		seq.AppendCallback(() =>
		{
			UnityEngine.Object.Destroy(this._root.gameObject);
			timeSpeedMultiplier = 1f;
		});
		return seq;
    }

    /// <summary>
    /// Works as a toggle. With nothing selected it opens themeIndex. With a theme already open, any
    /// call closes level 2, whatever the argument, which is how ExitTheme's -1 closes it.
    /// </summary>
    void SelectTheme(int themeIndex)
    {
        TimerReset();
        if (_selectedTheme < 0)
        {
            _selectedTheme = themeIndex;
            _selectedContent = -1;
            // Guards against a -1 passed when nothing is open, which leaves the state unchanged.
            if (_selectedTheme >= 0)
            {
                LayoutGrid grid = LayoutGridManager.Instance.Layout(2, _data.themeList[_selectedTheme].contentList.Count);
                int index = 0;
                for (int i = 0; i < _themeList.Count; i++)
                {
                    if (_themeList[i].themeIndex == _selectedTheme)
                    {
                        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, false);
                        // The picked theme moves to the first level-2 slot, and its arrival runs
                        // CreateLevel2.
                        _themeList[i].MoveToFront(
                            RenderManager.Instance.GetPosition(
                                grid.imagePositions[0],
                                _anchorIndex
                            ),
                            grid.imagePositions[0].size * Vector2.one,
                            CreateLevel2
                        );
                    }
                    else
                    {
                        // Other themes take corner slots in list order, and index advances only
                        // for them. With 4 themes and theme 2 picked, themes 0, 1 and 3 get
                        // corners 0, 1 and 2.
                        _themeList[i].MoveIdleToBack(
                            RenderManager.Instance.GetPosition(
                                grid.imageCornerPositions[index++],
                                _anchorIndex
                            ),
                            _themeList.Count
                        );

                    }
                }
            }
        }
        else
        {
            // Teardown comes first; DisposeLevel2 copies the index it needs before _selectedTheme
            // is cleared.
            DisposeLevel2();
            _selectedTheme = -1;
        }
    }

    /// <summary>
    /// Only contentIndex is used, as a position in _contentList, which CreateLevel2 fills in
    /// content order.
    /// </summary>
    void SelectContent(int themeIndex, int contentIndex)
    {
        TimerReset();
        // A repeated pick of the content already open is ignored.
        if (contentIndex == _selectedContent) return;

        _selectedContent = contentIndex;
        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, false);

        // Content with one slide opens its slide show straight away. Otherwise the content first
        // moves to screen centre and the others dim to half alpha.
        if (_contentList[_selectedContent].Content.slideList.Count == 1)
        {
            CreateSlideShow();
        }
        else
        {
            for (int i = 0; i < _contentList.Count; i++)
            {
                if (i == _selectedContent)
                {
                    _contentList[i].MoveToFront(
                        RenderManager.Instance.GetScreenCenter(_anchorIndex),
                        CreateSlideShow
                    );
                }
                else
                {
                    _contentList[i].FadeTo(0.5f, ContentController.FADE_TIME);
                }
            }
        }
    }

    void ExitTheme()
    {
        if (_backButton != null)
        {
            // The back button stops taking clicks here and is destroyed later in DisposeLevel2's
            // callback.
            _backButton.interactable = false;
        }
        SelectTheme(-1);
    }

    public void SwitchToGamme(int nextGamme, int anchorIndex)
    {
        TimerReset();
        // Picking the line already shown only restarts the timer.
        if (nextGamme == _productLineIndex) return;
        GammeDisplayManager.Instance.SwitchDisplay(nextGamme, _anchorIndex);
    }

    /// <summary>
    /// Schedules one theme creation per theme, spaced by themeCreationInterval, then adds the
    /// buttons and enables clicks. For example, with 3 themes, a 0.3 s interval and a CreationTime
    /// of 1.5, themes start at 0, 0.3 and 0.6 s and the buttons appear at 0.9 + 1.0 = 1.9 s.
    /// </summary>
    private void CreateLevel1()
    {
        var seq = DOTween.Sequence();
        _createThemeIndex = 0;
        float delay = GammeDisplayManager.Instance.themeTemplate.CreationTime;
        for (var i = 0; i < _data.themeList.Count; i++)
        {
            seq.AppendCallback(() =>
            {
                CreateNextTheme();
            });
			seq.AppendInterval(Timing.Settings.themeCreationInterval);
        }
		seq.AppendInterval(delay - 0.5f);
		seq.AppendCallback(() =>
		{
			CreateChangeUniverseButton();
			CreateLanguageChoice();
			RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
		});
    }

    /// <summary>
    /// Each theme starts at the title's position and is initialised with its level-1 target and the
    /// title transform. Its MoveIn runs from the init callback.
    /// </summary>
    private void CreateNextTheme()
    {
        var th = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.themeTemplate);
        th.SetNameForDebug("Theme_" + (this._productLineIndex + 1) + "_" + (this._createThemeIndex + 1));
        this._themeList.Add(th);
        th.themeIndex = _createThemeIndex;
        th.contentIndex = 0;
        th.anchorIndex = _anchorIndex;
        Parent(th.transform);
        th.transform.localPosition = this._title.transform.localPosition;

        // The level-1 layout for the full theme count gives this theme's slot, and the slot size
        // becomes its fit size.
        Point pt = LayoutGridManager.Instance.Layout(1, _data.themeList.Count).imagePositions[_createThemeIndex];
        th.sizeFitter = pt.size * Vector2.one;
        th.InitTheme(
            _data.themeList[_createThemeIndex],
            RenderManager.Instance.GetPosition(pt, _anchorIndex),
            this._title.transform,
            _anchorIndex,
            () =>
            {
                th.MoveIn();
            }
        );
        th.OnSelect = SelectTheme;
        _createThemeIndex++;
        // Re-sorting after each addition keeps the draw order correct while themes are still
        // appearing.
        SortThemesFrontToBack();
    }

    private void DisposeLevel1()
    {
        // Requires _disposeThemeIndex to be below the theme count; one call is scheduled per
        // theme.
        _themeList[_disposeThemeIndex].MoveOut();
        _disposeThemeIndex++;
    }

    /// <summary>
    /// Runs when the picked theme reaches the front. It moves the title to its level-2 spot, hides
    /// the theme and builds its contents in its place.
    /// </summary>
    private void CreateLevel2()
    {
        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, false);
        CreateBackButton();
        LayoutGrid grid = LayoutGridManager.Instance.Layout(2, _data.themeList[_selectedTheme].contentList.Count);
        this._title.transform.localPosition = RenderManager.Instance.GetPosition(
            grid.titlePosition, 
            _anchorIndex
        );

        ThemeController activeTheme = _themeList[_selectedTheme];
        activeTheme.gameObject.SetActive(false);

        var list = _data.themeList[_selectedTheme].contentList;
        _contentControllers = new List<ContentController>();
        _contentList.Clear();
        var lastController = UnityEngine.Object.Instantiate(
            GammeDisplayManager.Instance.contentTemplate
        );
        // The loop runs from last to first, inserting at 0, so both lists end up in content order.
        // Content 0 reuses lastController, created first, so the others can take its transform as
        // their anchor.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            var ctrl = i == 0 
                ? lastController 
                : UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.contentTemplate);

            ctrl.SetNameForDebug("Content_" + (this._productLineIndex + 1) + "_" + (this._selectedTheme + 1) + "_" + (i + 1));
            _contentList.Insert(0, ctrl);
            ctrl.themeIndex = _selectedTheme;
            ctrl.contentIndex = i;
            Parent(ctrl.transform);
            // Every content starts at the first slot, where the theme sat, and the others then
            // move to their own slots.
            ctrl.transform.localPosition = RenderManager.Instance.GetPosition(
                grid.imagePositions[0],
                _anchorIndex
            );

            ctrl.sizeFitter = grid.imagePositions[i].size * Vector2.one;
            ctrl.parentTitle = _title;
            if (i == 0)
            {
                // Content 0 takes over from the hidden theme, and the theme's title becomes the
                // level-2 subtitle.
                ctrl.InitFromTheme(_themeList[this._selectedTheme], list[0].title);
                _title.ShowSubTitleLevel2(_data.themeList[this._selectedTheme].title);
            }
            else
            {
                ctrl.Init(list[i],
                    RenderManager.Instance.GetPosition(grid.imagePositions[i], _anchorIndex),
                    lastController.transform,
                    _anchorIndex,
                    () =>
                    {
                        // Clicks come back when each content finishes moving in.
                        ctrl.MoveIn(() =>
                        {
                            RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
                        }
                        );
                    }
                );
            }
            ctrl.OnSelect = SelectContent;

            _contentControllers.Insert(0, ctrl);
        }
        _themeList[this._selectedTheme].transform.SetAsLastSibling();
        // With a single content, clicks are enabled and it is opened at once.
        if (_contentControllers.Count == 1)
        {
            RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
            _contentControllers[0].OnClick();
        }
        // Options and change-universe buttons are raised last so they stay above the contents.
        if (_options != null) _options.transform.SetAsLastSibling();
        if (_changeUniverse != null) _changeUniverse.transform.SetAsLastSibling();
    }


    private void DisposeLevel2()
    {
        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, false);

        for (int i = 0; i < _contentControllers.Count; i++)
        {
            _contentControllers[i].MoveOut();
        }
        _title.HideSubTitleLevel2();
        ThemeController activeTheme = _themeList[this._selectedTheme];
        // The theme hidden in CreateLevel2 is shown again before it moves back.
        activeTheme.gameObject.SetActive(true);

        var seq = DOTween.Sequence();
        // The 1 s pause, scaled by the speed multiplier, only happens when several contents are
        // moving out.
        if (_contentControllers.Count > 1)
        {
            seq.AppendInterval(1f / GammeDisplayManager.Instance.TimeSpeedMultiplier(_anchorIndex));
        }

        // A copy is needed because the caller sets _selectedTheme to -1 before this callback runs.
        int index = _selectedTheme;
        seq.AppendCallback(() =>
        {
            UnityEngine.Object.Destroy(this._backButton.gameObject);
            LayoutGrid grid = LayoutGridManager.Instance.Layout(1, _data.themeList.Count);
            this._title.transform.localPosition = RenderManager.Instance.GetPosition(
                grid.titlePosition, 
                _anchorIndex
            );

            for (int i = 0; i < _themeList.Count; i++)
            {
                if (i == index)
                {
                    // Clicks come back when the opened theme returns to its idle spot; the other
                    // themes come back from their corners.
                    _themeList[i].MoveFrontToIdle(() =>
                    {
                        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
                    }
                    );
                }
                else
                {
                    _themeList[i].MoveBackToIdle();
                }
            }
            SortThemesFrontToBack();
        });
    }

    private void CreateTitle()
    {
        this._title = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.titleTemplate);
        _title.SetNameForDebug("Title_" + (this._productLineIndex + 1));
        // The title never becomes interactable and lets raycasts pass through, so it never takes
        // clicks.
        _title.neverClickable = true;
        _title.Group.blocksRaycasts = false;
        Parent(_title.transform);
        LocalizedText.SetTextKey(_title.title, _data.GetTitle());
        LocalizedText.SetTextKey(_title.subTitle, _data.GetSubTitle());

        LayoutGrid grid = LayoutGridManager.Instance.Layout(1, _data.themeList.Count);
        _title.transform.localPosition = RenderManager.Instance.GetPosition(
            grid.titlePosition, 
            _anchorIndex
        );
    }

    private void CreateChangeUniverseButton()
    {
        _changeUniverse = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.changeButton);
        Parent(_changeUniverse.transform);
        _changeUniverse.transform.localPosition = RenderManager.Instance.GetPosition(
            LayoutGridManager.Instance.changeUniverseButton, 
            _anchorIndex
        );
        
        // The button calls SwitchToGamme with the chosen product line.
        _changeUniverse.SwitchUniverseCallback = SwitchToGamme;
        _changeUniverse.anchorIndex = _anchorIndex;
        _changeUniverse.currentGammeindex = _productLineIndex;
    }

    private void CreateLanguageChoice()
    {
        // Created only when the manager enables the language switch; it sits at screen centre.
        if (!GammeDisplayManager.Instance.enableLanguageSwitchButton) return;

        _options = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.optionsTemplate);
        _options.name = "Options_" + _anchorIndex;
        _options.anchorIndex = _anchorIndex;
        Parent(_options.transform);
        _options.transform.localPosition = RenderManager.Instance.GetScreenCenter(_anchorIndex);
    }

    void CreateBackButton()
    {
        this._backButton = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.backButton);
        _backButton.transform.SetParent(_themeList[_selectedTheme].transform.parent);
        _backButton.transform.localScale = Vector3.one;
        // Placed where the next theme in the list is; with 3 themes and theme 2 open, that is
        // theme 0's position.
        _backButton.transform.localPosition = _themeList[(_selectedTheme + 1) % _themeList.Count].transform.localPosition;

        _backButton.onClick.AddListener(ExitTheme);

        Wiggle wb = _backButton.gameObject.AddComponent<Wiggle>();
        wb.radius = Main.Instance.settings.wiggleRadius;
        wb.distanceLimit = Main.Instance.settings.wiggleDistance;

        // Lines aimed at any theme other than the open one are retargeted to the back button.
        for (int i = 0; i < _themeList.Count; i++)
        {
            if (_themeList[i].themeIndex != _selectedTheme)
            {
                for (int k = 0; k < LineManager.Instance.UsedLines.Count; k++)
                {
                    var line = LineManager.Instance.UsedLines[k];
                    if (line.target == _themeList[i].transform)
                    {
                        line.ChangeTarget(_backButton.transform);
                    }
                }
            }
        }
    }
    
    private void CreateSlideShow()
    {
        _slideShow = UnityEngine.Object.Instantiate(GammeDisplayManager.Instance.slideShowTemplate);
        Parent(_slideShow.transform);
        _slideShow.transform.localPosition = RenderManager.Instance.GetScreenCenter(_anchorIndex);
        _slideShow.transform.localScale = Vector3.one;
        _slideShow.OnExit = DisposeSlideShow;
        _slideShow.Init(this._contentList[_selectedContent].Content, _anchorIndex);
        // The change-universe button shrinks to 0 while the slide show is open and
        // DisposeSlideShow scales it back to 1.
        _changeUniverse.transform.DOScale(0, 0.2f);
        // DisposeSlideShow is handed both to the slide show's OnExit and to the render filter, so
        // either one can close it.
        RenderManager.Instance.InsertFilter(_slideShow.transform, _anchorIndex, DisposeSlideShow);
        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
    }

    void DisposeSlideShow()
    {
        _changeUniverse.transform.DOScale(1, 0.2f);
        RenderManager.Instance.RemoveFilter(_slideShow.transform);
        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, false);

        if (_slideShow != null) _slideShow.Dispose();

        for (int i = 0; i < _contentList.Count; i++)
        {
            // Only multi-slide content moved to the front, so only it moves back. All other
            // contents fade back to full alpha.
            if (i == _selectedContent && _contentList[_selectedContent].Content.slideList.Count != 1)
            {
                _contentList[i].MoveFromFront(() =>
                {
                    // When the theme has a single content, closing the slide show also leaves the
                    // theme; otherwise clicks are enabled again.
                    if (_contentControllers.Count == 1)
                    {
                        this.ExitTheme();
                    }
                    else
                    {
                        RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
                    }
                });
                continue;
            }
            _contentList[i].FadeTo(1f, ContentController.FADE_TIME);
        }
        // Single-slide content waits a fixed 1 s before making the same choice.
        if (_contentList[_selectedContent].Content.slideList.Count == 1)
        {
            var seq = DOTween.Sequence();
            seq.AppendInterval(1);
            seq.AppendCallback(()=>
            {
                if (_contentControllers.Count == 1)
                {
                    this.ExitTheme();
                }
                else
                {
                    RenderManager.Instance.EnableClicksOnScreen(_anchorIndex, true);
                }
            });
        }
        // Cleared only after the checks above have used it.
        _selectedContent = -1;
    }

    /// <summary>
    /// A negative duration means the default from the settings. Replacing _timer means UpdateTimer
    /// polls only the newest countdown.
    /// </summary>
    public void TimerReset(float duration = -1)
    {
        if (duration < 0)
        {
            duration = Main.Instance.settings.timeBeforeGammeExit;
        }
        this._timer = new CountDownTimer(duration);
        _timer.OnFinished += OnTimeOut;
        _timer.Start();
    }

    void OnTimeOut()
    {
        // Passes this display's own product line and anchor to the manager.
        GammeDisplayManager.Instance.SwitchDisplay(_productLineIndex, _anchorIndex);
    }

    /// <summary>
    /// Returns false until a timer exists, and otherwise returns whatever the current timer's
    /// CheckFinished reports.
    /// </summary>
    public bool UpdateTimer()
    {
        if (_timer != null)
        {
            return _timer.CheckFinished();
        }
        return false;
    }

    /// <summary>
    /// The first theme gets the highest sibling index and so renders above the others; 3 themes get
    /// indices 3, 2 and 1.
    /// </summary>
    void SortThemesFrontToBack()
    {
        for (int i = 0; i < _themeList.Count; i++)
        {
            _themeList[i].transform.SetSiblingIndex(_themeList.Count - i);
        }
    }

    void Parent(Transform tr, string hookName = null)
    {
        tr.SetParent(this._root);
        // Scale is reset after reparenting so the object keeps unit scale under the root.
        tr.localScale = Vector3.one;
    }
}
