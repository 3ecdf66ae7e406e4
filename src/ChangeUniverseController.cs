/*
 * Runs a radial pop-up menu: toggling the host button fans out one button for each Item, each on a
 * pooled line from this transform at the Item's angle and labelled with its product line's title.
 * Clicking one of these buttons passes its gamme index and the anchor to SwitchUniverseCallback.
 * Open queues AddItem calls in a DOTween sequence spaced by spawnInterval. Close kills that
 * sequence and retracts only the items already out, at half durations. _index is a shared cursor
 * into items, reset by both, and the host button stays non-interactable until each animation has
 * finished.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChangeUniverseController : MonoBehaviour
{
    [System.Serializable]
    public class Item
    {
        public int gammeIndex;
        private int _anchorIndex;

        public float angle;
        private Button _button;
        private LineConnector _line;
        public float lineLength = 1f;

        /// <summary>
        /// Example: angle 90 and lineLength 1 give about (0, 1, 0), straight up from the host.
        /// </summary>
        private Vector3 offset
        {
            get
            {
                return lineLength * new Vector3(
                    Mathf.Cos(angle * Mathf.Deg2Rad),
                    Mathf.Sin(angle * Mathf.Deg2Rad),
                    0
                    );
            }
        }

        /// <summary>
        /// Parents the button to root's parent, so it is a sibling of the host. It starts at the
        /// host's position with zero scale, travels out along the line, then grows to full size.
        /// </summary>
        public void Spawn(Button template, System.Action<int, int> SwitchUniverseCallback,
            Transform root, float lineExtentionTime, float itemScaleTime, int currentGammeIndex, int anchor)
        {
            _anchorIndex = anchor;

            _button = Instantiate(template);
            _button.transform.SetParent(root.parent);
            _button.transform.localPosition = root.localPosition;
            _button.transform.localScale = Vector3.zero;

            // The lambda reads gammeIndex when clicked, not when spawned.
            _button.onClick.AddListener(() => { SwitchUniverseCallback(gammeIndex, _anchorIndex); });

            Text t = _button.GetComponentInChildren<Text>();
            LocalizedText.SetTextKey(t, ContentDesc.Instance.desc.productLineList[gammeIndex].title);
            // The current universe is only greyed; its button still gets the click listener.
            if (gammeIndex == currentGammeIndex)
            {
                t.color = Color.grey;
            }

            _line = LineManager.Instance.PopLine(1);
            _line.includeBranches = false;
            // The line follows the button's transform, so it stretches while the button moves out.
            _line.anchor = root;
            _line.target = _button.transform;

            var seq = DOTween.Sequence();
            seq.Append(_button.transform.DOLocalMove(root.localPosition + offset, lineExtentionTime));
            seq.Append(_button.transform.DOScale(Vector3.one, itemScaleTime));
        }

        /// <summary>
        /// Plays Spawn in reverse: shrink, then slide back to the line's anchor. The line goes back
        /// to the pool and the button is destroyed only when this finishes, so the line stays
        /// attached during the retraction.
        /// </summary>
        public void Despawn(float lineExtentionTime, float itemScaleTime)
        {
            var seq = DOTween.Sequence();
            seq.Append(_button.transform.DOScale(Vector3.zero, itemScaleTime));
            seq.Append(_button.transform.DOLocalMove(_line.anchor.localPosition, lineExtentionTime));
            seq.AppendCallback(() =>
            {
                LineManager.Instance.PushLine(_line);
                Destroy(_button.gameObject);
            });
        }
    }

    public Button subButtonTemplate;
    public Item[] items;
    /// <summary>
    /// Passed to items, the render filter and the display timer reset.
    /// </summary>
    public int anchorIndex;
    public int currentGammeindex;

    public System.Action<int, int> SwitchUniverseCallback;

    private bool _opened;
    private int _index;
    private Button _button;
    private Sequence _opening;
    public float spawnInterval = 0.1f;
    public float lineExtentionTime = 0.5f;
    public float itemScaleTime = 0.5f;

    /// <summary>
    /// Close and Open both depend on _button, which is set here.
    /// </summary>
    private void Start()
    {
        _button = GetComponent<Button>();
    }

    /// <summary>
    /// Any toggle counts as activity for this anchor's display timer.
    /// </summary>
    public void ToggleState()
    {
        GammeDisplayManager.Instance.TimerReset(anchorIndex);
        _opened = !_opened;
        if (_opened)
        {
            Open();
        }
        else
        {
            Close();
        }
    }

    /// <summary>
    /// The filter calls OnClickFilter, so a click it catches toggles the menu shut. Example: 3
    /// items, spawnInterval 0.1, both times 0.5: spawns at 0, 0.1 and 0.2 s; button usable again at
    /// 0.3 + 1.0 = 1.3 s.
    /// </summary>
    public void Open()
    {
        RenderManager.Instance.InsertFilter(transform, anchorIndex, OnClickFilter, -1f);
        _button.interactable = false;
        _index = 0;

        var seq = _opening = DOTween.Sequence();
        for (int i=0; i<items.Length; i++)
        {
            // The callback does not capture i; each AddItem call takes the next item through
            // _index.
            seq.AppendCallback(() => { AddItem(); });
            seq.AppendInterval(spawnInterval);
        }

        seq.AppendInterval(lineExtentionTime + itemScaleTime);
        seq.AppendCallback(() => { _button.interactable = true; });
    }

    void OnClickFilter()
    {
        ToggleState();
    }

    /// <summary>
    /// An open menu is retracted first and destroyed when the retraction ends.
    /// </summary>
    public void Dispose()
    {
        if (_opened)
        {
            Close().AppendCallback(() => { Destroy(gameObject); });
        }
        else
        {
            Destroy(gameObject);
        }
    }

    Sequence Close ()
    {
        // Items that the opening has not spawned yet stay unspawned; only those out go back.
        _opening.Kill();
        // Example: closed after 2 of 3 spawns, spawned is 2 and items 0 and 1 despawn.
        int spawned = _index;
        _button.interactable = false;
        RenderManager.Instance.RemoveFilter(transform);
        _index = 0;

        var seq = DOTween.Sequence();
        for (int i = 0; i < spawned; i++)
        {
            seq.AppendCallback(() => { RemoveItem(); });
            seq.AppendInterval(spawnInterval);
        }

        // Waits for the last despawn, which runs at half durations.
        seq.AppendInterval(lineExtentionTime / 2 + itemScaleTime / 2);
        seq.AppendCallback(() => { _button.interactable = true; });

        return seq;
    }

    void AddItem()
    {
        items[_index].Spawn(subButtonTemplate, SwitchUniverseCallback, transform, 
            lineExtentionTime, itemScaleTime, currentGammeindex, anchorIndex);
        _index++;
    }

    /// <summary>
    /// Walks items from 0 again, since Close reset _index.
    /// </summary>
    void RemoveItem()
    {
        items[_index].Despawn(lineExtentionTime / 2, itemScaleTime / 2);
        _index++;
    }
}
