/*
 * Loads a campaign JSON on start. It then replaces each product line title and subtitle, and each
 * theme, content and slide title, with a generated key, and writes two indented JSON files. One
 * file holds the English localization data made of key and original-text pairs. The other holds
 * the campaign rewritten to contain the keys instead of text. The load is asynchronous, so all of
 * the generation runs from the OnLoaded callback.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

public class DescFixer : MonoBehaviour 
{
    public Campaign desc;
    public string path = "$data/mivatia_sample.json";
    public string output = "$data/generated_localization.json";
    public string outputForDesc = "$data/generated_desc.json";

    /// <summary>
    /// Modify adds one entry per replaced field, in traversal order; the array built from this list
    /// becomes the localization entries.
    /// </summary>
    public List<LocalizationItem> list = new List<LocalizationItem>();

    void Start()
    {
        AssetLoader.Instance.LoadString(AssetLocator.ResolvePath(path), OnLoaded);
    }

    void OnLoaded(object data, int reqId)
    {
        var str = data as string;
        desc = JsonConvert.DeserializeObject <Campaign> (str);
        GenerateLocalization();
    }

    void GenerateLocalization()
    {
        var data = new LocalizationData();
        data.language = "en";
        for (int i = 0; i < desc.productLineList.Count; i++)
        {
            var prod = desc.productLineList[i];
            // The field is passed by ref so Modify can record its current text and then overwrite
            // the field with the key.
            Modify(ref prod.title, "gammeTitle" + (i + 1));
            Modify(ref prod.subTitle, "gammeSubtitle" + (i + 1));
            
            for (int j = 0; j < prod.themeList.Count; j++)
            {
                var theme = prod.themeList[j];
                Modify(ref theme.title, "themeTitle" + (i + 1) + "." + (j + 1));

                for (int k = 0; k < theme.contentList.Count; k++)
                {
                    var content = theme.contentList[k];
                    Modify(ref content.title, "contentTitle" + (i + 1) + "." + (j + 1) + "." + (k + 1));
                    for (int l = 0; l < content.slideList.Count; l++)
                    {
                        var slide = content.slideList[l];
                        Modify(ref slide.title, "slideTitle" + (i + 1) + "." + (j + 1) + "." + (k + 1) + "." + (l + 1));
                    }
                }
            }
        }

        data.entries = list.ToArray();

        // The localization file is written first, then the campaign that now holds keys; both
        // paths are resolved through AssetLocator.
        File.WriteAllText(AssetLocator.ResolvePath(output), JsonConvert.SerializeObject(data, Formatting.Indented));
        File.WriteAllText(AssetLocator.ResolvePath(outputForDesc), JsonConvert.SerializeObject(desc, Formatting.Indented));
    }

    void Modify(ref string s, string replacement)
    {
        // The entry is built with the key first and the original text second, before the field is
        // overwritten.
        list.Add(new LocalizationItem(replacement, s));
        s = replacement;
    }

    /// <summary>
    /// Linear scan that returns the key of the first recorded entry whose text equals value, or
    /// null when none matches.
    /// </summary>
    string TryFind(string value)
    {
        foreach (var i in list)
        {
            if (i.value == value)
                return i.key;
        }
        return null;
    }
}
