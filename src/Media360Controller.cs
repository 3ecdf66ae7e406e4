/*
 * Shows a 360-degree image or video in a UI panel. Start clones a scene template whose camera
 * renders a textured cube into a RenderTexture shown by img. It then either streams video onto the
 * cube through MediaPlayerCtrl or decodes an image file onto the cube's material, and fades the
 * panel in once content is ready. Drags are scaled and passed to the camera's LookAround, and
 * OnDestroy frees the texture, material, render texture and clone that Start made.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class Media360Controller : MediaController, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	MediaPlayerCtrl _video;

	public Transform root360template;
	public Image progress;
	public bool isVideo360;

	Transform _root360;
	Camera _renderCam;
	Renderer _renderCube;
	Texture _loadedImage;

	LookAround _lookAroundCam;

	public bool showProgress = true;
	public float aspectRatio = 1.7777f;

	public override void Start()
	{
		_root360 = Instantiate(root360template);
		_renderCam = _root360.GetComponentInChildren<Camera>();
		_renderCube = _root360.GetComponentInChildren<Renderer>();
		// The material is cloned so the _Y and mainTexture changes below stay on this panel and
		// not on the template's shared asset.
		_renderCube.sharedMaterial = Instantiate(_renderCube.sharedMaterial);
		_lookAroundCam = _renderCam.GetComponent<LookAround>();
		// Width follows the panel aspect: with SCREEN_HEIGHT 1080 and aspectRatio 1.7777,
		// RoundToInt(1919.9) gives a 1920x1080 target.
		_renderCam.targetTexture = new RenderTexture(Mathf.RoundToInt(RenderManager.SCREEN_HEIGHT * aspectRatio), RenderManager.SCREEN_HEIGHT, 0, RenderTextureFormat.ARGB32);
		img.texture = _renderCam.targetTexture;

		if (isVideo360)
		{
			_video = gameObject.AddComponent<MediaPlayerCtrl>();
			_video.m_bAutoPlay = true;
			_video.m_TargetMaterial = new GameObject[] { _renderCube.gameObject };
			_video.Load("file://" + AssetLocator.ResolvePath("$data/" + path));
			_video.OnVideoFirstFrameReady += () =>
			{
				_group.DOFade(1, fadeTime);
				if (enlargeOnStart) Enlarge(null);
			};
			// At the end of playback, an enlarged panel first calls onReduce and then passes
			// onExit to Enlarge; otherwise onExit runs at once.
			_video.OnEnd += () =>
			{
				if (_enlarged)
				{
					if (onReduce != null) onReduce();
					Enlarge(onExit);
				}
				else
				{
					if (onExit != null) onExit();
				}
			};
			_renderCube.sharedMaterial.SetFloat("_Y", 0);
			progress.fillAmount = 0;
		}
		else
		{
			_renderCube.sharedMaterial.SetFloat("_Y", 1);
			showProgress = false;
			// The 2x2 size is only a placeholder that LoadImage replaces with the file's real
			// dimensions; the read is synchronous, so OnImageLoaded is called directly with
			// request id 0.
			var newLoaded = new Texture2D(2, 2, TextureFormat.ARGB32, false);
			newLoaded.LoadImage(System.IO.File.ReadAllBytes(AssetLocator.ResolvePath("$data/" + path)));
			OnImageLoaded(newLoaded, 0);
		}
		base.Start();
	}

	void Update()
	{
		if (progress != null)
		{
			progress.transform.parent.gameObject.SetActive(showProgress);
			if (showProgress && _video != null && _video.GetDuration() > 0)
				progress.fillAmount = (float)_video.GetSeekPosition() / _video.GetDuration();
			GammeDisplayManager.Instance.TimerReset(anchorIndex);
		}
	}

	void OnImageLoaded(object o, int requestId)
	{
		_loadedImage = o as Texture;
		_renderCube.sharedMaterial.mainTexture = _loadedImage;
		_group.DOFade(1, fadeTime);
		if (enlargeOnStart) Enlarge(null);
	}

	void OnDestroy()
	{
		if (_loadedImage != null) Destroy(_loadedImage);
		if (_root360 != null)
		{
			Destroy(_renderCube.sharedMaterial);
			Destroy(_renderCam.targetTexture);
			Destroy(_root360.gameObject);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		_lookAroundCam.OnPress(true);
	}

	public void OnDrag(PointerEventData eventData)
	{
		GammeDisplayManager.Instance.TimerReset(anchorIndex);
		// Pixel deltas become fractions of the render target, so a 192-pixel drag across a
		// 1920-wide target passes 0.1.
		Vector2 delta = new Vector2(eventData.delta.x / _renderCam.targetTexture.width, eventData.delta.y / _renderCam.targetTexture.height);
		_lookAroundCam.OnDrag(delta);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_lookAroundCam.OnPress(false);
	}
}
