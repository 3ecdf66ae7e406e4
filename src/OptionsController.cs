/*
 * Builds a language picker for one display anchor. Start hides the whole object when at most one
 * language exists; otherwise it clones the template button once per language and selects the
 * anchor's current language. SelectLanguage applies a choice and updates each button's highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class OptionsController : MonoBehaviour
{
	public GameObject languages;
	public int anchorIndex;
	public Button languageButtonTemplate;

	List<LanguageSelectorController> _selectors = new List<LanguageSelectorController>();

	void Start()
	{
		var list = LocalizationManager.Instance.GetLanguageList();
		if (list.Count <= 1) gameObject.SetActive(false);
		else
		{
			for (int i = 0; i < list.Count; ++i)
			{
				var newButton = Spawn(languageButtonTemplate);
				newButton.GetComponentInChildren<Text>().text = LocalizationManager.Instance.GetLanguageName(list[i]);
				var c = newButton.GetComponent<LanguageSelectorController>();
				_selectors.Add(c);
				c.language = list[i];
			}
			languageButtonTemplate.gameObject.SetActive(false);
			SelectLanguage(LocalizationManager.Instance.currentLanguage[anchorIndex]);
		}
	}

	Button Spawn(Button b)
	{
		var newGO = Instantiate(b);
		newGO.transform.SetParent(b.transform.parent);
		newGO.transform.localPosition = b.transform.localPosition;
		newGO.transform.localScale = b.transform.localScale;
		return newGO;
	}

	public void SelectLanguage(string language)
	{
		GammeDisplayManager.Instance.TimerReset(anchorIndex);
		LocalizationManager.Instance.SetLanguage(anchorIndex, language);
		foreach (var s in _selectors)
			s.HighLight(s.language == LocalizationManager.Instance.currentLanguage[anchorIndex]);
	}
}
