using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Loads the languages that the settings name and keeps one current language per screen.
/// </summary>
public class LocalizationManager : JMonoSingleton<LocalizationManager>
{
    /// <summary>
    /// The entry under which a language's own file gives its name.
    /// </summary>
    public const string LANGUAGE_NAME_KEY = "languageName";

    public string[] currentLanguage = new string[2];

    public event Action OnLanguageChanged;

    private List<string> _languages = new List<string>();
    private Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

    void Start()
    {
        Load();
    }

    /// <summary>
    /// Reads the files that the settings name; both screens then take the default language.
    /// </summary>
    public void Load()
    {
        _languages.Clear();
        _tables.Clear();
        foreach (var file in Main.Instance.settings.localization ?? new string[0])
        {
            AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(file), OnLoaded);
        }
        currentLanguage = new string[] { Main.Instance.settings.defaultLanguage, Main.Instance.settings.defaultLanguage };
        foreach (var text in FindObjectsOfType<LocalizedText>())
        {
            text.Localize();
        }
    }

    void OnLoaded(object o, int requestId)
    {
        var json = o as string;
        if (json == null) return;
        var data = JsonConvert.DeserializeObject<LocalizationData>(json);
        var table = new Dictionary<string, string>();
        foreach (var entry in data.entries ?? new LocalizationItem[0])
        {
            table[entry.key] = entry.value;
        }
        if (!_tables.ContainsKey(data.language))
        {
            _languages.Add(data.language);
        }
        _tables[data.language] = table;
    }

    /// <summary>
    /// The key itself when the key or the language is unknown, so plain text shows as it is.
    /// </summary>
    public string Get(string key, string language)
    {
        Dictionary<string, string> table;
        string value;
        if (key != null && language != null && _tables.TryGetValue(language, out table) && table.TryGetValue(key, out value))
        {
            return value;
        }
        return key;
    }

    public List<string> GetLanguageList()
    {
        return new List<string>(_languages);
    }

    public string GetLanguageName(string language)
    {
        string name = Get(LANGUAGE_NAME_KEY, language);
        return name == LANGUAGE_NAME_KEY ? language : name;
    }

    /// <summary>
    /// A loaded language becomes that screen's; an unknown one is refused.
    /// </summary>
    public void SetLanguage(int anchorIndex, string language)
    {
        if (language == null || !_tables.ContainsKey(language))
        {
            Debug.LogWarning("Unknown language: " + language);
            return;
        }
        currentLanguage[anchorIndex] = language;
        foreach (var text in FindObjectsOfType<LocalizedText>(true))
        {
            if ((text.transform.position.x < 0 ? 0 : 1) == anchorIndex)
            {
                text.Localize();
            }
        }
        if (OnLanguageChanged != null)
        {
            OnLanguageChanged();
        }
    }
}
