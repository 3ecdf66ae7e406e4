/*
 * Shows the translation of its key in the attached Text. Localize runs on Start and whenever
 * SetTextKey changes the key.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]

public class LocalizedText : MonoBehaviour
{
	private Text _text;

	public string key;

	private void Start()
	{
		this.Localize();
	}
	public void Localize()
	{
		if (_text == null)
		{
			_text = GetComponent<Text>();
		}
		// Exactly two current languages are needed. A text left of world x = 0 uses the first one,
		// and any other text uses the second.
		if (LocalizationManager.Instance.currentLanguage.Length != 2) return;
		string language = LocalizationManager.Instance.currentLanguage[transform.position.x < 0 ? 0 : 1];
		_text.text = LocalizationManager.Instance.Get(this.key, language);
	}

	public static void SetTextKey(Text t, string key)
	{
        if (t == null) Debug.LogError("text is null!!");
        var p = t.GetComponent<LocalizedText>();
		if (p != null)
		{
			p.key = key;
			p.Localize();
		}
		else
		{
			// A Text without this component just shows the key itself.
			t.text = key;
		}
	}
}
