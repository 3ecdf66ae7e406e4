/*
 * Makes a horizontal ScrollRect settle on whole slides by driving its velocity toward a target
 * child. Update stops once that child crosses the ScrollRect's local origin and snaps the content
 * onto it. Between snaps, Update keeps a smoothed velocity that OnEndDrag uses to judge flicks,
 * and a finished drag reports the chosen index to the nearest ancestor SlideShowController.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(ScrollRect))]
public class ScrollViewSnap: MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public float snapSpeed = 2f;
	public float range = 0.25f;
	public bool useTransitionsOnSelectionFromButtons = false;

	private Transform _container;
	private ScrollRect _scrollRect;
	private bool _lerp;
	private Vector2 _wantedVelocity;
	private int _targetIndex;

	void Start()
	{
		_scrollRect = gameObject.GetComponent<ScrollRect>();
		_container = _scrollRect.content;
		_lerp = false;
	}

	private float ActualSnapSpeed
	{
		// Speed and range scale with the first child's width, so the content needs at least one
		// child; with snapSpeed 2 and an 800-wide slide, the snap velocity is 1600.
		get { return snapSpeed * _container.GetChild(0).GetComponent<RectTransform>().sizeDelta.x; }
	}

	private float ActualRange
	{
		get { return range * _container.GetChild(0).GetComponent<RectTransform>().sizeDelta.x; }
	}

	public void SetSlide(int index)
	{
		int currentIndex = FindNearest();
		_targetIndex = index;
		if (_targetIndex != currentIndex)
		{
			if (useTransitionsOnSelectionFromButtons)
			{
				_lerp = true;
				_wantedVelocity.x = -(_targetIndex - currentIndex) * ActualSnapSpeed;
				_scrollRect.velocity = _wantedVelocity;
			}
			else
			{
				var delta = _scrollRect.transform.InverseTransformPoint(_container.GetChild(_targetIndex).position);
				_container.localPosition = _container.localPosition - delta;
			}
		}
	}

	void Update()
	{
		if (_lerp)
		{
			var delta = _scrollRect.transform.InverseTransformPoint(_container.GetChild(_targetIndex).position);
			// A positive wanted velocity moves content right, so the target counts as reached once
			// its offset turns positive, and the reverse for negative; the test applies only above
			// a speed of 10.
			if ((_wantedVelocity.x > 10 && delta.x > 0) || (_wantedVelocity.x < -10 && delta.x < 0))
			{
				_lerp = false;
				_wantedVelocity = Vector2.zero;
				_scrollRect.velocity = Vector2.zero;
				_container.localPosition = _container.localPosition - delta;
			}
		}
		else
		{
			_wantedVelocity = Vector2.Lerp(_wantedVelocity, _scrollRect.velocity, 0.2f);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
	}

	public void OnDrag(PointerEventData eventData)
	{
		_lerp = false;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		_lerp = true;
		_targetIndex = FindNearest();
		var delta = _scrollRect.transform.InverseTransformPoint(_container.GetChild(_targetIndex).position);
		// A flick faster than 2 can move one slide past the nearest: with range 0.25 and 800-wide
		// slides, a rightward flick whose nearest slide still sits more than 200 right of centre
		// picks the previous slide.
		if (_wantedVelocity.x > 2.0f && _targetIndex > 0 && delta.x > ActualRange)
		{
			--_targetIndex;
		}
		if (_wantedVelocity.x < -2.0f && _targetIndex < _container.childCount - 1 && delta.x < -ActualRange)
		{
			++_targetIndex;
		}
		delta = _scrollRect.transform.InverseTransformPoint(_container.GetChild(_targetIndex).position);
		_wantedVelocity.x = (delta.x > 0 ? -1 : 1) * ActualSnapSpeed;
		_scrollRect.velocity = _wantedVelocity;

		for (var go = transform.parent; go != null; go = go.parent)
		{

			var f = go.GetComponent<SlideShowController>();
			if (f != null)
			{
				// Passing false stops SlideShowController from calling SetSlide back on this
				// component.
				f.SetSlide(_targetIndex, false);
				break;
			}
		}
	}

	int FindNearest()
	{
		int nearest = 0;
		float nearestDistance = 1000000f;
		for (int i = 0; i < _container.childCount; ++i)
		{
			// A plain horizontal distance; slides more than 1000000 away are never picked.
			float distance = Mathf.Abs(_scrollRect.transform.position.x - _container.GetChild(i).position.x);
			if (distance < nearestDistance) { nearestDistance = distance; nearest = i;}
		}
		return nearest;
	}
}
