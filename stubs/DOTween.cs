// Stand-in for the DOTween tweening library (DG.Tweening, DG.Tweening.Core,
// DG.Tweening.Plugins.Options): tweens and sequences with the members that the scripts call, driven
// once a frame by the engine stand-in's frame loop, with a linear ease. Written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> _getter;
        readonly DOSetter<T> _setter;
        readonly T _end;
        readonly Func<T, T, float, T> _lerp;
        T _start;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            _getter = getter;
            _setter = setter;
            _end = endValue;
            _lerp = lerp;
            this.duration = Math.Max(0, duration);
        }

        /// <summary>The start value is read when the tween starts playing.</summary>
        internal override void Startup() => _start = _getter();
        internal override void Apply(float time) => _setter(_lerp(_start, _end, duration <= 0 ? 1 : time / duration));
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>Declared so that the scripts' using directive resolves; nothing of it is used.</summary>
    public struct FloatOptions { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float duration, position;
        internal bool started, completed, killed, inSequence;
        internal TweenCallback onComplete;
        internal UnityEngine.Object target;

        /// <summary>Stops the tween; OnComplete fires only when complete is true.</summary>
        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Goto(duration);
            killed = true;
        }

        internal virtual void Startup() { }
        internal abstract void Apply(float time);

        internal void Goto(float time)
        {
            if (killed || completed) return;
            // As DOTween's safe mode: a tween whose target was destroyed dies silently.
            if (!ReferenceEquals(target, null) && target == null) { killed = true; return; }
            if (!started) { started = true; Startup(); }
            position = Math.Min(time, duration);
            Apply(position);
            if (position >= duration && !completed && !killed)
            {
                completed = true;
                DOTween.Safely(onComplete);
            }
        }
    }

    public abstract class Tweener : Tween { }

    public class Sequence : Tween
    {
        readonly List<(float at, Tween tween, TweenCallback callback)> _items = new List<(float, Tween, TweenCallback)>();
        readonly HashSet<int> _fired = new HashSet<int>();

        /// <summary>Places the tween after the current end; the sequence alone plays it from then on.</summary>
        public Sequence Append(Tween t)
        {
            t.inSequence = true;
            _items.Add((duration, t, null));
            duration += t.duration;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback)
        {
            _items.Add((duration, null, callback));
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0, interval);
            return this;
        }

        /// <summary>Callbacks fire in order as the time passes them, several in one update if need be.</summary>
        internal override void Apply(float time)
        {
            for (int i = 0; i < _items.Count && !killed; i++)
            {
                var (at, tween, callback) = _items[i];
                if (at > time) break;
                if (tween != null) tween.Goto(time - at);
                else if (_fired.Add(i)) DOTween.Safely(callback);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();

        internal static void Safely(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static T Add<T>(T t) where T : Tween
        {
            _tweens.Add(t);
            return t;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Add(new TweenerCore<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Vector2> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) =>
            Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        public static TweenerCore<Vector3> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) =>
            Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));

        internal static TweenerCore<Color> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) =>
            Add(new TweenerCore<Color>(getter, setter, endValue, duration, (a, b, t) => Color.Lerp(a, b, t)));

        /// <summary>Called by the engine stand-in once a frame, between Update and LateUpdate.</summary>
        public static void ManualUpdate(float deltaTime)
        {
            // Each running tween that is not inside a sequence moves on by the one delta given
            // here. DOTween's own ManualUpdate takes a scaled and an unscaled delta, and it moves
            // only the tweens whose update type is set to manual.
            foreach (var t in _tweens.ToList())
                if (!t.inSequence && !t.killed) t.Goto(t.position + deltaTime);
            _tweens.RemoveAll(t => t.inSequence || t.killed || t.completed);
        }

        /// <summary>Kills the tweens played on that target; those inside a sequence play on with it.</summary>
        internal static void Kill(object target)
        {
            foreach (var t in _tweens)
                if (!t.inSequence && ReferenceEquals(t.target, target)) t.Kill();
        }

        public static void KillAll()
        {
            foreach (var t in _tweens) t.killed = true;
            _tweens.Clear();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        internal static T SetTarget<T>(this T t, UnityEngine.Object target) where T : Tween
        {
            t.target = target;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static void DOKill(this Component target) => DOTween.Kill(target);

        public static TweenerCore<Vector3> DOLocalMove(this Transform t, Vector3 endValue, float duration) =>
            DOTween.To(() => t.localPosition, x => t.localPosition = x, endValue, duration).SetTarget(t);

        public static TweenerCore<Vector3> DOMove(this Transform t, Vector3 endValue, float duration) =>
            DOTween.To(() => t.position, x => t.position = x, endValue, duration).SetTarget(t);

        public static TweenerCore<Vector3> DOScale(this Transform t, Vector3 endValue, float duration) =>
            DOTween.To(() => t.localScale, x => t.localScale = x, endValue, duration).SetTarget(t);

        public static TweenerCore<Vector3> DOScale(this Transform t, float endValue, float duration) => t.DOScale(endValue * Vector3.one, duration);

        public static TweenerCore<float> DOFade(this Graphic g, float endValue, float duration) =>
            DOTween.To(() => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, endValue, duration).SetTarget(g);

        public static TweenerCore<Color> DOColor(this Graphic g, Color endValue, float duration) =>
            DOTween.To(() => g.color, c => g.color = c, endValue, duration).SetTarget(g);

        public static TweenerCore<float> DOFade(this CanvasGroup g, float endValue, float duration) =>
            DOTween.To(() => g.alpha, a => g.alpha = a, endValue, duration).SetTarget(g);
    }
}
