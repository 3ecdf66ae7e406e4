using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using MaterialUI;

public class SlideShow360ItemController : MonoBehaviour
{
	public Media360Controller media360Template;

	Media360Controller _panel;

	public void Init(SlideShowController ctrl, string path, bool isVideo, System.Action OnExit, System.Action OnReduce)
	{
		// Each Init creates a new panel, and each panel's exit disposes that panel.
		var panel = _panel = Instantiate(media360Template);
		_panel.path = path;
		_panel.isVideo360 = isVideo;
		_panel.onExit = () =>
		{
			DisposeVideo(panel);
			if (OnExit != null) OnExit();
		};
		_panel.enlargeOnStart = true;
		_panel.onReduce = OnReduce;
		_panel.transform.SetParent(transform.parent);
		_panel.transform.position = ctrl.scrollView.transform.position;
		_panel.transform.localScale = Vector3.one;
		// Width comes from the slide height and the panel's aspect ratio, so the view keeps the
		// proportions of its render texture.
		_panel.GetComponent<RectTransform>().sizeDelta = new Vector2(ctrl.SlideSize.y * _panel.aspectRatio, ctrl.SlideSize.y);
		_panel.anchorIndex = ctrl.AnchorIndex;
	}

	void DisposeVideo(Media360Controller panel)
	{
		if (panel != null) panel.Dispose();
	}
}
