// Stand-in for the Unity engine (UnityEngine): the frame loop, messages, coroutines, time, keyboard,
// logging and the application settings that the scripts read. The host (player/, tests/) drives it
// with Engine.Frame and Engine.PressKeys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<Transform> roots = new List<Transform>();
        static readonly List<Object> _pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> _messages = new Dictionary<(Type, string), MethodInfo>();

        public static int frameCount { get; private set; }

        /// <summary>Every live game object of the scene, depth first, later siblings after earlier ones.</summary>
        public static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var root in roots.ToList())
                foreach (var t in Walk(root))
                    yield return t.gameObject;
        }

        static IEnumerable<Transform> Walk(Transform t)
        {
            if (t == null) yield break;
            yield return t;
            foreach (var c in t.children.ToList())
                foreach (var d in Walk(c))
                    yield return d;
        }

        internal static object Send(Behaviour b, string message)
        {
            var type = b.GetType();
            if (!_messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                _messages[(type, message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return null;
        }

        internal static void ActivationChanged(GameObject go, bool was)
        {
            if (was == go.activeInHierarchy) return;
            if (was) Deactivate(go); else Activate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (go.activeInHierarchy) Awaken(c);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToList())
                if (c is Behaviour b && b._onEnabled) Disable(b);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        /// <summary>Awake once, then OnEnable when enabled, as soon as the component is active.</summary>
        internal static void Awaken(Component c)
        {
            if (!(c is Behaviour b) || b == null) return;
            if (!b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled && !b._onEnabled && b != null && b.gameObject.activeInHierarchy)
            {
                b._onEnabled = true;
                Send(b, "OnEnable");
            }
        }

        static void Disable(Behaviour b)
        {
            b._onEnabled = false;
            b._coroutines.Clear();
            Send(b, "OnDisable");
        }

        internal static void SetEnabledState(Behaviour b, bool value)
        {
            if (value) Awaken(b);
            else if (b._onEnabled)
            {
                b._onEnabled = false;
                Send(b, "OnDisable");
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (!_pendingDestroy.Contains(obj)) _pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList())
                    DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList())
                    if (!(c is Transform)) DestroyNow(c);
                go.transform.Siblings.Remove(go.transform);
                go.transform._destroyed = true;
                go._destroyed = true;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b._onEnabled) Disable(b);
                    if (b._awoken) Send(b, "OnDestroy");
                }
                c._destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj._destroyed = true;
        }

        static List<Behaviour> LiveBehaviours() =>
            SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).ToList();

        /// <summary>
        /// One frame of the given length: pending Starts, Update, coroutines, tweens, LateUpdate, end of
        /// frame, then the deferred destroys.
        /// </summary>
        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();

            foreach (var b in LiveBehaviours())
                if (b.isActiveAndEnabled && b._awoken && !b._started)
                {
                    b._started = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour m && m != null)
                        m.StartCoroutine(routine);
                }
            foreach (var b in LiveBehaviours())
                if (b._started && b.isActiveAndEnabled) Send(b, "Update");
            StepCoroutines(false);
            try { DG.Tweening.DOTween.ManualUpdate(deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
            foreach (var b in LiveBehaviours())
                if (b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            StepCoroutines(true);
            // Deferred destroys happen here, after the end-of-frame coroutines, so such a
            // coroutine still sees objects destroyed this frame. Unity carries out destroys before
            // rendering, which comes before its end-of-frame coroutines.
            while (_pendingDestroy.Count > 0)
            {
                var list = _pendingDestroy.ToList();
                _pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var b in LiveBehaviours())
                foreach (var c in b._coroutines.ToList())
                    // One that an earlier step stopped, with its object, is passed over.
                    if (b._coroutines.Contains(c) && c.Ready(endOfFrame)) c.Step();
        }

        /// <summary>Runs frames of frameLength for that much game time.</summary>
        public static void Run(float seconds, float frameLength = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frameLength) Frame(frameLength);
        }

        /// <summary>
        /// Holds the keys for one frame, then lets go of the last one a frame before the others, as a
        /// hand lets go of S before shift.
        /// </summary>
        public static void PressKeys(float frameLength, params KeyCode[] keys)
        {
            Input.Hold(keys);
            Frame(frameLength);
            Input.Hold(keys.Take(keys.Length - 1));
            Frame(frameLength);
            Input.Hold(new KeyCode[0]);
            Frame(frameLength);
        }

        /// <summary>Destroys the whole scene and rewinds the clock, for the next scene in the same process.</summary>
        public static void Reset()
        {
            foreach (var root in roots.ToList()) DestroyNow(root.gameObject);
            _pendingDestroy.Clear();
            DG.Tweening.DOTween.KillAll();
            Input.Hold(new KeyCode[0]);
            Input.NextFrame();
            Input.NextFrame();
            Time.time = 0;
            frameCount = 0;
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitFor;
        float _resumeAt;
        int _frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (done) return false;
            if (_waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (_waitFor is WaitForSeconds) return Time.time >= _resumeAt - 1e-5f;
            if (_waitFor is Coroutine c) return c.done;
            return Engine.frameCount > _frame;
        }

        internal void Step()
        {
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); _stack.Clear(); break; }
                if (!more) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _waitFor = y;
                _frame = Engine.frameCount;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w.seconds;
                return;
            }
            done = true;
            _owner._coroutines.Remove(this);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Members are numbered from zero in this order. Unity's KeyCode values follow character codes
    /// (Space is 32, A is 97), so a cast to int gives other numbers here.
    /// </summary>
    public enum KeyCode
    {
        None, Space, Return, Escape, Backspace, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        static HashSet<KeyCode> _held = new HashSet<KeyCode>(), _now = new HashSet<KeyCode>(), _previous = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => _now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _now.Contains(key) && !_previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !_now.Contains(key) && _previous.Contains(key);

        /// <summary>For the host: these keys are down from the next frame on.</summary>
        public static void Hold(IEnumerable<KeyCode> keys) => _held = new HashSet<KeyCode>(keys);

        internal static void NextFrame()
        {
            _previous = _now;
            _now = new HashSet<KeyCode>(_held);
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        static readonly object _lock = new object();

        static void Write(LogType type, string text)
        {
            lock (_lock)
            {
                Console.WriteLine(type == LogType.Log ? text : "[" + type + "] " + text);
                Application.Raise(text, type);
            }
        }

        public static void Log(object message) => Write(LogType.Log, message?.ToString());
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString());
        public static void LogError(object message) => Write(LogType.Error, message?.ToString());
        public static void LogException(Exception e) => Write(LogType.Exception, e.ToString());
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace passed to listeners is always empty here, whereas Unity passes the stack
        /// trace of the logged message.
        /// </summary>
        internal static void Raise(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        /// <summary>
        /// isEditor is always false here, though Unity gives true inside the editor; and
        /// streamingAssetsPath below can be set by any code, where Unity's is read-only.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>The data folder; the host sets it.</summary>
        public static string streamingAssetsPath { get; set; } = "data";
    }

    public static class Screen
    {
        /// <summary>
        /// The screen starts at this fixed size instead of the display's. SetResolution below
        /// changes width and height at once, where Unity applies a new resolution only when the
        /// current frame is finished.
        /// </summary>
        public static int width { get; private set; } = 3840;
        public static int height { get; private set; } = 540;
        public static bool fullScreen { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }
}
