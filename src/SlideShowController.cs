/*
 * Runs a slideshow for one content item and anchor. Init starts a coroutine that builds a
 * thumbnail and a slide for each entry; for a lone video or 360 entry it skips the gallery and
 * opens that media at once. SetSlide keeps the thumbnails, title and arrow buttons in step with
 * the current index. Clicks on media slides dim the slideshow and open a panel through the item
 * controllers, whose callbacks restore opacity or exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using MaterialUI;

public class SlideShowController : FadeController
{
	public Text title;
	public Text slideTitle;
	public Button previous;
	public Button next;
	public Button exit;
	public RectTransform scrollView;
	public ScrollRect scrollViewThumbs;
	public ThumbnailController thumbTemplate;

	public SlideController slideTemplate;
	public Graphic galleryLine;
	public Image glow;

	List<ThumbnailController> _thumbs = new List<ThumbnailController>();
	List<SlideController> _slides = new List<SlideController>();
	protected Content _content;

	Texture _loadedTexture;
	Vector2 _loadedTextureDisplaySize;

	int _currentIndex;
	public System.Action OnExit;
	int _anchorIndex;

	public float fadeTimeBeforeVideo = 1.0f;
	public float fadeTargetValue = 0.2f;
	public SlideShowVideoItemController videoCtrl;
	public SlideShow360ItemController media360ctrl;

	public Content Content { get { return _content; } }
	public int AnchorIndex { get { return _anchorIndex; } }

	public void Init(Content c, int anchorIndex)
	{
		_anchorIndex = anchorIndex;
		_content = c;
		LocalizedText.SetTextKey(title, c.title);
		StartCoroutine(LoadThumbnails());
	}

	Vector2 _slideSize;

	IEnumerator LoadThumbnails()
	{
		var slideshowRect = GetComponent<RectTransform>();
		var scrollViewRect = scrollView.GetComponent<RectTransform>();
		// Height adds the sizeDelta heights of the slideshow and the scroll view. SlideSize
		// exposes this to the item controllers, and it is set once Init returns because code
		// before the first yield runs immediately.
		_slideSize = new Vector2(scrollViewRect.sizeDelta.x, slideshowRect.sizeDelta.y + scrollViewRect.sizeDelta.y);

		thumbTemplate.gameObject.SetActive(false);
		slideTemplate.gameObject.SetActive(false);
		var thumbParent = thumbTemplate.transform.parent;
		var slideParent = slideTemplate.transform.parent;
		// The template is taken out of slideParent so only the clones sit there; it is destroyed
		// after the loop.
		slideTemplate.transform.SetParent(null);

		galleryLine.gameObject.SetActive(!SingleSlide);

		// An empty slide list does not count as single, so the loop runs zero times and index 0 is
		// never read.
		if (!SingleSlide || _content.slideList[0].type == Slide.Style.img)
		{
			for (int i = 0; i < _content.slideList.Count; ++i)
			{
				var slide = _content.slideList[i];
				if (!SingleSlide)
				{
					var newThumb = Instantiate(thumbTemplate);
					newThumb.transform.SetParent(thumbParent);
					newThumb.transform.localScale = Vector3.one;
					newThumb.transform.localPosition = Vector3.zero;
					newThumb.gameObject.SetActive(true);
					newThumb.Select(i == 0);
					newThumb.Init(slide.thumbPath, i, SetSlide);
					_thumbs.Add(newThumb);
				}

				var newSlide = Instantiate(slideTemplate);
				newSlide.transform.SetParent(slideParent);
				newSlide.transform.localScale = Vector3.one;
				newSlide.transform.localPosition = Vector3.zero;
				newSlide.gameObject.SetActive(true);
				System.Action<int> callback = null;
				// Media slides show their thumbnail and open a player on click; plain image slides
				// load the full picture and get no click callback.
				string imagePath = slide.thumbPath;
				switch (slide.type)
				{
				case Slide.Style.video:
					callback = OnPlayVideo;
					break;
				case Slide.Style.img360:
					callback = OnPlay360;
					break;
				case Slide.Style.video360:
					callback = OnPlay360Video;
					break;
				default:
					imagePath = slide.path;
					break;
				}
				newSlide.Init(imagePath, i, callback);
				_slides.Add(newSlide);
				if (i == 0) SetSlide(0, false);

				yield return new WaitForSeconds(0.15f);
			}
		}
		else
		{
			fadeInOnEnable = 0;
			// A lone media slide has no gallery to show, so the slideshow fades out almost at once
			// and the panel opens directly.
			FadeTo(0, 0.1f, null);
			switch (_content.slideList[0].type)
			{
			case Slide.Style.video:
				OnPlayVideo(0);
				break;
			case Slide.Style.img360:
				OnPlay360(0);
				break;
			case Slide.Style.video360:
				OnPlay360Video(0);
				break;
			}
		}

		Destroy(slideTemplate.gameObject);
		scrollViewThumbs.enabled = true;
		yield return new WaitForEndOfFrame();
	}

	public void SetSlide(int index, bool informScrollView)
	{
		GammeDisplayManager.Instance.TimerReset(_anchorIndex);
		_currentIndex = index;
		for (int i = 0; i < _thumbs.Count; ++i)
			_thumbs[i].Select(_thumbs[i].index == _currentIndex);
		var slide = _content.slideList[index];
		LocalizedText.SetTextKey(slideTitle, slide.title);
		previous.gameObject.SetActive(index > 0);
		next.gameObject.SetActive(index < _content.slideList.Count - 1);
		// informScrollView is true for arrow-button changes and false when ScrollViewSnap reports
		// a change, which keeps the two from calling each other.
		if (informScrollView)
			scrollView.GetComponent<ScrollViewSnap>().SetSlide(index);
	}

	public void SetNextSlide(int inc)
	{
		// The index stays in range because SetSlide hides previous at index 0 and next at the last
		// index.
		_currentIndex += inc;
		SetSlide(_currentIndex, true);
	}

	public void OnClickExit()
	{
		GammeDisplayManager.Instance.TimerReset(_anchorIndex);
		if (OnExit != null) OnExit();
	}


	void OnPlayVideo(int index)
	{
		// The first callback runs on panel exit and closes the slideshow only in single-slide
		// mode; the second runs on reduce and restores full opacity only when a gallery sits
		// behind the panel.
		FadeTo(fadeTargetValue, fadeTimeBeforeVideo, null);
		videoCtrl.Init(this, _content.slideList[index].path, 
			() =>
			{
				if (SingleSlide)
					OnClickExit();
			},
			() =>
			{
				if (!SingleSlide)
					FadeTo(1, videoCtrl.videoTemplate.enlargeTime, null);
			}
		);
	}

	void OnPlay360(int index)
	{
		FadeTo(fadeTargetValue, fadeTimeBeforeVideo, null);
		media360ctrl.Init(this, _content.slideList[index].path, false,
			() =>
				{
					if (SingleSlide)
						OnClickExit();
				},
			() =>
				{
					if (!SingleSlide)
						FadeTo(1, media360ctrl.media360Template.enlargeTime, null);
				}
		);
	}

	void OnPlay360Video(int index)
	{
		FadeTo(fadeTargetValue, fadeTimeBeforeVideo, null);
		media360ctrl.Init(this, _content.slideList[index].path, true,
			() =>
				{
					if (SingleSlide)
						OnClickExit();
				},
			() =>
				{
					if (!SingleSlide)
						FadeTo(1, media360ctrl.media360Template.enlargeTime, null);
				}
		);
	}

	public bool SingleSlide { get { return _content.slideList.Count == 1; } }

	public Vector2 SlideSize
	{
		get { return _slideSize; }
	}
}
