// Stand-in for the Unity engine's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// graphics, buttons, canvas groups, scroll views and layout, with the pointer input that the host
// sends through Engine.Click and Engine.Drag. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>A call wired in the scene, as Unity's inspector stores it.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public bool hasArgument;
        public int intArgument;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);
        public void RemoveListener(UnityAction call) => _listeners.Remove(call);

        /// <summary>For the scene author: a call of target's public method, with an optional int argument.</summary>
        public void AddPersistentCall(Object target, string methodName, int? argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = methodName, hasArgument = argument.HasValue, intArgument = argument ?? 0 });

        public void Invoke()
        {
            foreach (var call in m_PersistentCalls.ToList())
            {
                if (call.target == null) continue;
                var method = call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public, null,
                    call.hasArgument ? new[] { typeof(int) } : Type.EmptyTypes, null);
                try { method?.Invoke(call.target, call.hasArgument ? new object[] { call.intArgument } : null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
            foreach (var listener in _listeners.ToList())
            {
                try { listener(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 pressPosition;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        public void Clear() { }
    }

    public abstract class Graphic : MonoBehaviour
    {
        static Material _defaultMaterial;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] Material m_Material;
        public bool raycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material material { get => m_Material ?? (_defaultMaterial ??= new Material { name = "Default UI Material" }); set => m_Material = value; }
        public RectTransform rectTransform => (RectTransform)transform;
        /// <summary>
        /// Always true in this stub, which ignores both arguments, unlike Unity, whose
        /// Graphic.Raycast also consults raycast filters on the object and its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => true;
        protected virtual void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        [SerializeField] bool m_Interactable = true;
        public Transition transition = Transition.ColorTint;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>Interactable itself and under every canvas group above it.</summary>
        public bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) break;
                }
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button also ignores clicks that are not from the left mouse button, but this
            // stub's PointerEventData carries no button.
            if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke();
        }
    }

    /// <summary>Clips its children to its rect: a point outside it reaches none of them.</summary>
    public class RectMask2D : MonoBehaviour { }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth = -1;
        public float preferredHeight = -1;
    }

    /// <summary>Lays out the active children left to right from its left edge, by their width.</summary>
    public class HorizontalLayoutGroup : MonoBehaviour
    {
        public float spacing;

        /// <summary>
        /// Positions children on every LateUpdate using only spacing and widths, never touching
        /// heights or y. Unity's group also applies padding, child alignment and child size
        /// control, and works through layout rebuilds.
        /// </summary>
        void LateUpdate()
        {
            var rt = (RectTransform)transform;
            float left = -rt.sizeDelta.x * rt.pivot.x;
            foreach (var child in rt.children.Where(c => c.gameObject.activeSelf).Cast<RectTransform>())
            {
                var le = child.GetComponent<LayoutElement>();
                float w = le != null && le.preferredWidth >= 0 ? le.preferredWidth : child.sizeDelta.x;
                child.localPosition = new Vector3(left + w * child.pivot.x, child.localPosition.y, child.localPosition.z);
                left += w + spacing;
            }
        }
    }

    /// <summary>A horizontal scroll view: drags move the content, which then glides with its velocity.</summary>
    public class ScrollRect : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public Vector2 velocity;
        public bool inertia = true;
        public float decelerationRate = 0.135f;
        bool _dragging;
        Vector3 _previous;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _dragging = true;
            velocity = Vector2.zero;
            _previous = content.localPosition;
        }

        /// <summary>
        /// Moves content only along x and never clamps it, unlike Unity's ScrollRect, which can
        /// also scroll vertically and by default keeps content inside the viewport with elastic
        /// movement.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            float scale = content.parent == null ? 1 : content.parent.lossyScale.x;
            content.localPosition += new Vector3(eventData.delta.x / (scale == 0 ? 1 : scale), 0, 0);
        }

        public void OnEndDrag(PointerEventData eventData) => _dragging = false;

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (content == null || dt <= 0) return;
            if (_dragging)
                velocity = Vector2.Lerp(velocity, (Vector2)((content.localPosition - _previous) / dt), dt * 10);
            else if (inertia)
            {
                velocity *= Mathf.Pow(decelerationRate, dt);
                if (Mathf.Abs(velocity.x) < 1) velocity = Vector2.zero;
                content.localPosition += new Vector3(velocity.x * dt, 0, 0);
            }
            else velocity = Vector2.zero;
            _previous = content.localPosition;
        }
    }
}

namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }

    public static partial class Engine
    {
        /// <summary>
        /// Tests an axis-aligned box built from position, size, scale and pivot, ignoring rotation,
        /// while Unity's rect hit test uses the rotated corners.
        /// </summary>
        static bool Contains(RectTransform rt, Vector2 point)
        {
            var p = rt.position;
            var s = Vector3.Scale(new Vector3(rt.sizeDelta.x, rt.sizeDelta.y, 0), rt.lossyScale);
            float xMin = p.x - Mathf.Abs(s.x) * rt.pivot.x, yMin = p.y - Mathf.Abs(s.y) * rt.pivot.y;
            return s.x != 0 && s.y != 0 && point.x >= xMin && point.x <= xMin + Mathf.Abs(s.x) && point.y >= yMin && point.y <= yMin + Mathf.Abs(s.y);
        }

        static bool BlockedByGroup(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts) return true;
                    if (g.ignoreParentGroups) return false;
                }
            }
            return false;
        }

        static bool ClippedByMask(Transform t, Vector2 point)
        {
            for (; t != null; t = t.parent)
            {
                var mask = t.GetComponent<RectMask2D>();
                if (mask != null && mask.enabled && !Contains((RectTransform)t, point)) return true;
            }
            return false;
        }

        /// <summary>The topmost raycast target at that canvas point: the last one in drawing order.</summary>
        public static Graphic RaycastTop(Vector2 point) =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Graphic>())
                .Where(g => g.isActiveAndEnabled && g.raycastTarget && Contains(g.rectTransform, point)
                    && g.Raycast(point, null) && !BlockedByGroup(g.transform) && !ClippedByMask(g.transform, point))
                .LastOrDefault();

        static List<T> HandlersFrom<T>(GameObject hit, Func<T, bool> accept = null)
        {
            for (var t = hit.transform; t != null; t = t.parent)
            {
                var found = t.gameObject.components.OfType<T>()
                    .Where(h => (!(h is Behaviour b) || b.isActiveAndEnabled) && (accept == null || accept(h))).ToList();
                if (found.Count > 0) return found;
            }
            return new List<T>();
        }

        static void Safely(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>A click at a canvas point; returns the object hit, or null.</summary>
        public static GameObject Click(Vector2 point)
        {
            var hit = RaycastTop(point);
            if (hit == null) return null;
            var data = new PointerEventData { position = point, pressPosition = point };
            foreach (var h in HandlersFrom<IPointerClickHandler>(hit.gameObject)) Safely(() => h.OnPointerClick(data));
            return hit.gameObject;
        }

        /// <summary>A drag from a canvas point by a delta, spread over some frames; returns the object hit.</summary>
        public static GameObject Drag(Vector2 point, Vector2 delta, int frames, float frameLength)
        {
            var hit = RaycastTop(point);
            if (hit == null) return null;
            var target = HandlersFrom<IEventSystemHandler>(hit.gameObject, h => h is IBeginDragHandler || h is IDragHandler || h is IEndDragHandler);
            var data = new PointerEventData { position = point, pressPosition = point };
            foreach (var h in target.OfType<IBeginDragHandler>()) Safely(() => h.OnBeginDrag(data));
            for (int i = 0; i < frames; i++)
            {
                data.delta = delta / frames;
                data.position += data.delta;
                foreach (var h in target.OfType<IDragHandler>()) Safely(() => h.OnDrag(data));
                Frame(frameLength);
            }
            foreach (var h in target.OfType<IEndDragHandler>()) Safely(() => h.OnEndDrag(data));
            return hit.gameObject;
        }
    }
}
