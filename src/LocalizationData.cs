/// <summary>
/// One language's table, as the localization files hold it and DescFixer writes it.
/// </summary>
[System.Serializable]
public class LocalizationData
{
    public string language;
    public LocalizationItem[] entries;
}

[System.Serializable]
public class LocalizationItem
{
    public string key;
    public string value;

    public LocalizationItem(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
