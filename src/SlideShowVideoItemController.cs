using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using MaterialUI;

public class SlideShowVideoItemController : MonoBehaviour
{
	public VideoPanelController videoTemplate;

	VideoPanelController _videoPanel;

	public void Init(SlideShowController ctrl, string path, System.Action OnExit, System.Action OnReduce)
	{
		// Every Init creates a fresh panel, and each panel's exit disposes that panel.
		var panel = _videoPanel = Instantiate(videoTemplate);
		_videoPanel.path = path;
		_videoPanel.onExit = () =>
		{
			DisposeVideo(panel);
			if (OnExit != null) OnExit();
		};
		_videoPanel.enlargeOnStart = true;
		_videoPanel.onReduce = OnReduce;
		_videoPanel.transform.SetParent(transform.parent);
		_videoPanel.transform.position = ctrl.scrollView.transform.position;
		_videoPanel.transform.localScale = Vector3.one;
		// The video panel takes the whole slide size, unlike the 360 panel, which keeps its aspect
		// ratio.
		_videoPanel.GetComponent<RectTransform>().sizeDelta = ctrl.SlideSize;
		_videoPanel.anchorIndex = ctrl.AnchorIndex;
	}

	void DisposeVideo(VideoPanelController panel)
	{
		if (panel != null) panel.Dispose();
	}
}
