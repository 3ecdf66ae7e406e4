/*
 * Shows one slide's picture fitted inside its parent with the source aspect ratio kept, and
 * reports clicks to the callback given to Init by passing the slide's index.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class SlideController : JMonoBehaviour, IPointerClickHandler
{
	public int index;
	public RawImage img;

	System.Action<int> _onClick;

	public void Init(string path, int id, System.Action<int> onClick)
	{
		_onClick = onClick;
		index = id;
		if (path == null) return;
		img.color = new Color(0, 0, 0, 0);
		AssetLoader.Instance.LoadImage(AssetLocator.ResolvePath("$data/" + path), OnThumbLoaded);
	}

	void OnThumbLoaded(object o, int requestId)
	{
		img.color = Color.white;
		img.texture = o as Texture;
		var newSize = img.transform.parent.GetComponent<RectTransform>().sizeDelta;
		float destAR = newSize.x / newSize.y;
		float srcAR = (float)img.texture.width / img.texture.height;
		// A 400x300 parent (1.33) and a 1000x500 texture (2.0) take the else branch: height
		// becomes 300 x 1.33 / 2 = 200, giving 400x200.
		if (destAR > srcAR)
		{
			newSize.x *= srcAR / destAR;
		}
		else
		{
			newSize.y *= destAR / srcAR;
		}
		img.GetComponent<RectTransform>().sizeDelta = newSize;
	}

	void OnDestroy()
	{
		if (img.texture != null)
			AssetLoader.Instance.Release(img.texture);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (_onClick != null) _onClick(index);
	}
}
