/*
 * Serializable tuning values for the gamme, title, theme and content animations; the static
 * Settings reads them from the display manager, so every caller shares one set.
 */
using UnityEngine;

[System.Serializable]
public class Timing
{
	//Gamme
	public float gammeFadeIn = 1;
	public float gammeZoomIn = 2;
	public float gammeZoomFade = 1;
	public float gammeRollOverZoom = 1.2f;
	public float gammeRollOverTime = 0.2f;
	public float gammeZoomFactor = 2;

	//Titles
	public float titleFadeIn = 1;

	//Theme Graph
	public float themeCreationInterval = 0.2f;

	public float themeToBackground = 1f;
	public float themeToFront = 1f;
	public float themeLineExtension = 1f;
	public float themeScaleIn = 1f;
	/// <summary>
	/// Pause between the line's arrows expanding and the theme scaling in.
	/// </summary>
	public float themePreScaleIn = 0.5f;

	public float contentScaleIn = 1f;
	public float contentToFront = 1f;

	public static Timing Settings { 
		get { return GammeDisplayManager.Instance.Time; }
	}
}
