/*
 * Opens a 360-degree image or video panel for a slideshow, cloned from a template and placed over
 * the slideshow's scroll view.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using MaterialUI;

public class SlideShow360ItemController : MonoBehaviour
{
	public Media360Controller media360Template;

	public void Init(SlideShowController ctrl, string path, bool isVideo, System.Action OnExit, System.Action OnReduce)
	{
		// Each Init creates a new panel, and each panel's exit disposes that panel.
		var panel = Instantiate(media360Template);
		panel.path = path;
		panel.isVideo360 = isVideo;
		panel.onExit = () =>
		{
			DisposeVideo(panel);
			if (OnExit != null) OnExit();
		};
		panel.enlargeOnStart = true;
		panel.onReduce = OnReduce;
		panel.transform.SetParent(transform.parent);
		panel.transform.position = ctrl.scrollView.transform.position;
		panel.transform.localScale = Vector3.one;
		// Height follows the slide and width follows the panel's aspect ratio: a slide height of
		// 900 with aspectRatio 1.7777 gives about 1600x900.
		panel.GetComponent<RectTransform>().sizeDelta = new Vector2(ctrl.SlideSize.y * panel.aspectRatio, ctrl.SlideSize.y);
		panel.anchorIndex = ctrl.AnchorIndex;
	}

	void DisposeVideo(Media360Controller panel)
	{
		if (panel != null) panel.Dispose();
	}
}
