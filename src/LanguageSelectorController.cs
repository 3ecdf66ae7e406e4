/*
 * A button that passes its language string to an OptionsController when clicked. It recolours its
 * child Text to show whether it is the highlighted choice.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageSelectorController : MonoBehaviour
{
    public string language;
    public OptionsController ctrl;
	
	public Color defaultColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	public Color highLightColor = Color.white;

    private void Start()
    {
        var button = GetComponent<Button>();
        button.onClick.AddListener(Select);
    }

    public void Select()
    {
        ctrl.SelectLanguage(language);
    }

    public void HighLight(bool state)
    {
		GetComponentInChildren<Text>().color = state ? highLightColor : defaultColor;
    }
}
