/*
 * Thumbnail that loads its image by path, fades it in with the colour for its selection state and
 * crops it to fill its layout box; a click passes its index and true to the callback. With no path
 * it keeps its current texture and sets its height from that texture's aspect.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;

public class ThumbnailController : JMonoBehaviour, IPointerClickHandler {

	public int index;
	public RawImage img;
	Action<int, bool> _onClick;

	public Color unselectedColor;
	bool _selected;
	float FADETIME = 0.2f;

	public void Init(string path, int id, Action<int, bool> onClick){
		_onClick = onClick;
		index = id;
		if (path != null)
		{
			Debug.Log (AssetLocator.ResolvePath ("$data/" + path));
			AssetLoader.Instance.LoadImage(AssetLocator.ResolvePath("$data/" + path), OnThumbLoaded);
			// Stays transparent until the image arrives; OnThumbLoaded then fades it to the
			// selection colour.
			img.color = new Color(0, 0, 0, 0);
		}
		else
			GetComponent<LayoutElement>().preferredHeight = GetComponent<LayoutElement>().preferredWidth * 1f * img.texture.height / img.texture.width;
	}

	void OnThumbLoaded(System.Object o, int requestId){
		img.texture = o as Texture;
		img.DOColor(_selected ? Color.white : unselectedColor, FADETIME);

		LayoutElement le = GetComponent<LayoutElement>();
		float containerWidth = le.preferredWidth;
		float containerHeight = le.preferredHeight;
		float containerRatio = containerWidth / containerHeight;
		float textureRatio = img.texture.width * 1f / img.texture.height;
		Rect uvRectTmp = img.uvRect;
		// Crops through uvRect instead of stretching: in a 2:1 box a 1:1 texture gets scale 0.5,
		// so v runs from 0.25 to 0.75.
		if(containerRatio >= textureRatio){
			float scale = textureRatio / containerRatio;
			uvRectTmp.yMin = (1f - scale) / 2f;
			uvRectTmp.yMax = 1 - uvRectTmp.yMin;
		}
		else{
			float scale = containerRatio / textureRatio;
			uvRectTmp.xMin = (1f - scale) / 2f;
			uvRectTmp.xMax = 1 - uvRectTmp.xMin;
		}
		img.uvRect = uvRectTmp;
	}

	void OnDestroy(){
		if (img.texture != null)
			AssetLoader.Instance.Release(img.texture);
	}

	public void OnPointerClick(PointerEventData eventData){
		_onClick(index, true);
	}

	public void Select(bool state){
		_selected = state;

		var a = img.color;
		Color c = state ? Color.white : unselectedColor;
		// Keeping the current alpha means a selection made before the load leaves the thumbnail
		// hidden.
		c.a = a.a;
		img.color = c;

	}
}
