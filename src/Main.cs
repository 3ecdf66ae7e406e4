/*
 * Singleton that loads the general settings and the per-flower settings from JSON and switches the
 * display between a video state and a menu state. Awake starts both loads, and Start shows the
 * video. When sensors are disabled in settings, coroutines drive the flow: the video moves to the
 * menu after a delay, then the menu highlights entries one by one. It also owns an optional
 * countdown, polled in Update, that calls a stored callback when it expires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class Main : JMonoSingleton<Main>
{
    public string settingsFile;
    public string flowersFile;

    /// <summary>
    /// None is only the initial value, so the first ShowVideo always passes its state check.
    /// </summary>
    public enum State
    {
        None,
        Video,
        Menu
    }

    private CountDownTimer _timer;
    public Action OnTimeOut;

    private State _currentState = State.None;
        
    /// <summary>
    /// Shows the countdown's remaining seconds for inspection, or -1 when no timer exists.
    /// </summary>
    public float debugTimer;

    public Graphic dummyVideo;

    /// <summary>
    /// Field initializers act as defaults, because Json.NET overwrites only the fields present in
    /// the settings text.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public bool enableSensors = true;
        public bool preload = true;
        public bool forceUlpoadToVram = true;
        public bool loadImages;
        public float timeBeforeVideoExit = 10f;
        public float timeBeforeMainMenuExit = 10f;
        public float timeBeforeGammeExit = 30f;
        public float timeBetweenAutoTouchToExplore = 1f;
        public float wiggleRadius = 0.2f;
        public float wiggleDistance = 0.5f;
        public string defaultLanguage = "en";
        public string[] localization;
        public int antiAliasing = 1;
        public float starIntensity = 1f;
        public float flowerStarIntensity = 1f;
        public float screenDarkeningFilterOpacity = 0.9f;
        public int subtitlesFontSize = 22; 
    }

    public Settings settings;

    /// <summary>
    /// Passing a callback starts a fresh countdown. Passing none restarts the current countdown, if
    /// there is one, and keeps its previous callback.
    /// </summary>
    public static void ResetTimer(Action callback = null)
    {
        Instance.CreateTimer(callback);
    }

    public void CreateTimer(Action callback)
    {
        if (callback != null)
        {
            // The duration is always timeBeforeMainMenuExit. A replaced timer is no longer polled
            // by Update, so its event never fires.
            _timer = new CountDownTimer(settings.timeBeforeMainMenuExit);
            _timer.OnFinished += TimeOut;
            _timer.Start();
            OnTimeOut = callback;
        }
        else if (_timer != null)
        {
            _timer.Restart();
        }
    }

    private void TimeOut()
    {
        if (OnTimeOut != null)
            OnTimeOut();
    }

    void Awake()
    {
        AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(flowersFile), OnFlowersLoaded);
        Load();
    }

    void Start()
    {
        ShowVideo();
    }

    void Update()
    {
        if (_timer != null)
        {
            // The countdown has no clock of its own and fires OnFinished only when polled here, so
            // it expires on the first frame after its time is up.
            _timer.CheckFinished();
            debugTimer = _timer.Current;
        }
        else
        {
            debugTimer = -1f;
        }
    }

    /// <summary>
    /// Asynchronous: settings are replaced, and antialiasing applied, only when OnSettingsLoaded
    /// runs; the debugging hotkey calls this again to reload.
    /// </summary>
    public void Load()
    {
        AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(settingsFile), OnSettingsLoaded);
    }

    public void ShowMainMenu()
    {
        // Repeated calls while in the menu do nothing, so repeated sensor triggers neither re-show
        // the display nor stack highlight coroutines.
        if (_currentState != State.Menu)
        {
            dummyVideo.gameObject.SetActive(false);
            _currentState = State.Menu;
            GammeDisplayManager.Instance.Show();
            if (settings.enableSensors == false)
            {
                StartCoroutine(AutoToggleTouchtoExplore());
            }
        }
    }

    public void ShowVideo()
    {
        // Leaving the menu hides its display before the video object is re-enabled.
        if (_currentState == State.Menu)
        {
            GammeDisplayManager.Instance.Hide();
        }
        if (_currentState != State.Video)
        {
            _currentState = State.Video;
            dummyVideo.gameObject.SetActive(true);
            if (settings.enableSensors == false)
            {
                StartCoroutine(AutoToggleToMainScreen());
            }
        }
    }

    IEnumerator AutoToggleToMainScreen()
    {
        Debug.Log("auto main");
        // After the wait, the menu is shown only if the state is still Video.
        yield return new WaitForSeconds(settings.timeBeforeVideoExit);

        if (_currentState == State.Video)
            ShowMainMenu();
    }

    IEnumerator AutoToggleTouchtoExplore()
    {
        Debug.Log("auto touch");
        // Highlights entries 0 to 4 one at a time at fixed intervals, and stops as soon as the
        // state is no longer Menu.
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(settings.timeBetweenAutoTouchToExplore);

            if (_currentState == State.Menu)
            {
                GammeDisplayManager.Instance.gammes[i].HighLight(true);
            }
            else
            {
                yield break;
            }
        }
    }

    void OnFlowersLoaded(object objectLoaded, int requestId)
    {
        var data = objectLoaded as string;
        var flowers = JsonConvert.DeserializeObject<FlowerSetting[]>(data);

        // Only objects present at load time are matched, by case-insensitive comparison of object
        // name with id. Each object takes the last matching entry, and an object with no match
        // keeps its current settings.
        var flowerInteractions = FindObjectsOfType<FlowerInteraction>();
        foreach (var f in flowerInteractions)
            foreach (var s in flowers)
            {
                if (f.name.ToLower() == s.id.ToLower())
                {
                    f.settings = s;
                }
            }
    }

    void OnSettingsLoaded(object objectLoaded, int requestId)
    {
        var data = objectLoaded as string;
        // The whole object is replaced, so components that read Main.Instance.settings see the new
        // values on their next read.
        settings = JsonConvert.DeserializeObject<Settings>(data);

        QualitySettings.antiAliasing = settings.antiAliasing;
    }
}
