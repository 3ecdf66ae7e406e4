/*
 * Base for items that show an image and a title. Init stores the target position, anchor and
 * move-in action, starts an asynchronous image load and sets the title. When the texture arrives,
 * the item is sized to fit sizeFitter and the stored move-in action runs, so the item animates
 * only after loading.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ImageItemController : ItemController
{
    public const float IMAGE_MULTIPLIER = 0.3f;
    public const float IMAGE_FOCUSED_MULTIPLIER = 0.5f;
    public const float FADETIME = 1f;

    public Vector2 sizeFitter;

    public RawImage rawImage;
    protected Texture _loadedTexture;
    public Text title;

    protected Vector3 _targetPosition;
    protected Content _content;

    protected Transform _anchor;
    protected Action _moveIn;

	public Vector3 TargetPosition
	{
		get { return _targetPosition; }
	}

	public Content Content
	{
		get { return _content; }
	}

	public void Init(Content c, Vector3 targetPosition, Transform anchor, int anchorIndex, Action moveIn)
	{
		this.anchorIndex = anchorIndex;
		this._anchor = anchor;
		this._targetPosition = targetPosition;
		this._moveIn = moveIn;

		this._content = c;
		LoadImage(c.iconPath);
		LocalizedText.SetTextKey(this.title, c.title);
	}

	protected void LoadImage(string path)
	{
		// A texture that was already loaded is released before a new one is requested.
		if (this._loadedTexture != null)
		{
			OnDestroy();
			_loadedTexture = null;
		}
		AssetLoader.Instance.LoadImage(AssetLocator.ResolvePath("$data/" + path), OnImageLoaded);
	}

	/// <summary>
	/// Same rule as LocalizedText.SetTextKey: localize when the component exists, otherwise show
	/// the key.
	/// </summary>
	protected void SetLocalizedTitle(string key)
	{
		var p = title.GetComponent<LocalizedText>();
		if (p != null)
		{
			p.key = key;
			p.Localize();
		}
		else
		{
			title.text = key;
		}
	}

	void OnImageLoaded(object o, int requestId)
    {
        _loadedTexture = o as Texture;
        rawImage.texture = _loadedTexture;
		if (_loadedTexture != null)
        {
            this.JLog("rawImage.texture = " + _loadedTexture.width + "," + _loadedTexture.height);
			// Fits the texture inside sizeFitter while keeping its aspect ratio. Sizing (200,200)
			// with a 400x100 texture gives min(0.5, 2) = 0.5, so the item becomes 200x50. A zero
			// fit width uses the fixed 0.3 scale.
			float mult = sizeFitter.x > 0
				? Mathf.Min(sizeFitter.x / _loadedTexture.width, sizeFitter.y / _loadedTexture.height)
				: IMAGE_MULTIPLIER;
			GetComponent<RectTransform>().sizeDelta = mult * new Vector2(_loadedTexture.width, _loadedTexture.height);
        }
		// The move-in runs even when no texture came back.
		if (this._moveIn != null)
		{
			this._moveIn();
		}
    }

    void OnDestroy()
    {
        if (_loadedTexture != null)
        {
            AssetLoader.Instance.Release(_loadedTexture);
        }
    }
}
