/*
 * Opens a video panel for a slideshow, cloned from a template and placed over the slideshow's
 * scroll view at the slide's full size.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using MaterialUI;

public class SlideShowVideoItemController : MonoBehaviour
{
	public VideoPanelController videoTemplate;

	public void Init(SlideShowController ctrl, string path, System.Action OnExit, System.Action OnReduce)
	{
		// Every Init creates a fresh panel, and each panel's exit disposes that panel.
		var panel = Instantiate(videoTemplate);
		panel.path = path;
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
		// Unlike the 360 panel, the size here is SlideSize itself rather than a width derived from
		// an aspect ratio.
		panel.GetComponent<RectTransform>().sizeDelta = ctrl.SlideSize;
		panel.anchorIndex = ctrl.AnchorIndex;
	}

	void DisposeVideo(VideoPanelController panel)
	{
		if (panel != null) panel.Dispose();
	}
}
