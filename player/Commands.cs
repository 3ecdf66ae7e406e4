/*
 * Runs one typed line at a time against the live scene. Execute trims the line, splits it on
 * spaces and dispatches on the first word. The engine handles time, keys and pointer input; Add
 * builds a component by reflection; Dump prints the active hierarchy. Pointer turns a name into a
 * canvas point, either parsed from X,Y or taken as the centre of the N-th active object that
 * Active finds, and reports what the engine's send call hit. Add parses its assignments with
 * Assignments and converts each value with Value before it switches the new object on. Every
 * result and error message goes to the writer given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The typed commands: wait SECONDS, key NAME[+NAME...], click NAME [N], drag NAME DX DY [N],
    /// add TYPE [FIELD=VALUE ...], dump [NAME]. N picks the N-th active object of that name (from 0);
    /// a NAME of the form X,Y is a point of the canvas.
    /// </summary>
    public class Commands
    {
        readonly Scene _scene;
        readonly TextWriter _out;

        public Commands(Scene scene, TextWriter output)
        {
            _scene = scene;
            _out = output;
        }

        /// <summary>
        /// Invariant culture makes "0.5" parse the same under any machine locale; bad text throws
        /// FormatException, which Execute reports.
        /// </summary>
        static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            // RemoveEmptyEntries lets words be separated by several spaces; since the trimmed line
            // is non-empty, parts always has at least one word.
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (parts[0])
                {
                    case "wait":
                        Engine.Run(Number(parts[1]), Scene.FRAME);
                        break;
                    case "key":
                        // Names are joined by +, parsed case-insensitively as KeyCode values and
                        // sent together, so "key leftshift+a" sends LeftShift and A; an unknown
                        // name throws ArgumentException.
                        Engine.PressKeys(Scene.FRAME, parts[1].Split('+').Select(k => Enum.Parse<KeyCode>(k, true)).ToArray());
                        break;
                    case "click":
                        // The optional third word picks among same-named active objects, and is 0
                        // when absent; unlike drag, a click is followed by a single Engine.Frame
                        // of Scene.FRAME.
                        Pointer(parts[1], parts.Length > 2 ? int.Parse(parts[2]) : 0, point => Engine.Click(point));
                        Engine.Frame(Scene.FRAME);
                        break;
                    case "drag":
                        var delta = new Vector2(Number(parts[2]), Number(parts[3]));
                        // For drag the index is the optional fifth word; the delta is captured by
                        // the lambda and passed to Engine.Drag with the frame length.
                        Pointer(parts[1], parts.Length > 4 ? int.Parse(parts[4]) : 0, point => Engine.Drag(point, delta, 10, Scene.FRAME));
                        break;
                    case "add":
                        // The assignments are cut from the original line rather than rejoined from
                        // parts, so spacing inside JSON values survives; the search starts at 3,
                        // past "add", so for "add Foo a=1" it finds Foo at 4 and passes " a=1".
                        Add(parts[1], line.Substring(line.IndexOf(parts[1], 3, StringComparison.Ordinal) + parts[1].Length));
                        break;
                    case "dump":
                        Dump(parts.Length > 1 ? parts[1] : null);
                        break;
                    default:
                        _out.WriteLine("unknown command: " + parts[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is JsonException)
            {
                _out.WriteLine("bad command: " + line + " (" + e.Message + ")");
            }
        }

        /// <summary>
        /// Objects match by exact name and activeInHierarchy, in the order Engine.SceneObjects
        /// gives them; an index past the last match gives null, which callers report.
        /// </summary>
        static GameObject Active(string name, int index) =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy && g.name == name).ElementAtOrDefault(index);

        /// <summary>
        /// A RectTransform's position is its pivot, so the centre lies (0.5 - pivot) of the scaled
        /// size away on each axis: position (10,20), pivot (0,0.5) and size 100x40 at scale 1 give
        /// (60,20).
        /// </summary>
        static Vector2 Centre(RectTransform rt)
        {
            var s = Vector3.Scale(rt.sizeDelta, rt.lossyScale);
            return new Vector2(rt.position.x + (0.5f - rt.pivot.x) * s.x, rt.position.y + (0.5f - rt.pivot.y) * s.y);
        }

        void Pointer(string name, int index, Func<Vector2, GameObject> send)
        {
            Vector2 point;
            // "X,Y" names a canvas point rather than an object.
            var xy = name.Split(',');
            // Both halves must parse for a point, so "120,-30" is a point but "a,b" falls back to
            // an object lookup; the index is ignored for points.
            if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
                && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
                point = new Vector2(x, y);
            else
            {
                var target = Active(name, index);
                if (target == null)
                {
                    _out.WriteLine("no active object named " + name);
                    return;
                }
                // The object is expected to carry a RectTransform; the cast throws otherwise.
                point = Centre((RectTransform)target.transform);
            }
            // send is the engine's click or drag; the report names the object it returns, or says
            // nothing was there when it returns null.
            var hit = send(point);
            _out.WriteLine(name + ": " + (hit == null ? "nothing there" : "hit " + hit.name));
        }

        /// <summary>A new object with that component of the program, its fields set before it wakes.</summary>
        void Add(string typeName, string assignments)
        {
            // The name is looked up as a full type name in the assembly that holds Main, so a
            // namespaced type needs its namespace; only Component types are accepted.
            var type = typeof(Main).Assembly.GetType(typeName);
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                _out.WriteLine("no component named " + typeName);
                return;
            }
            var go = new GameObject(typeName);
            go.transform.SetParent(_scene.Canvas.transform, false);
            // The object is switched off before the component is added, so the component does not
            // wake until the fields are set and the object is switched on; a value that fails to
            // convert throws out of the loop and leaves the object inactive under the canvas.
            go.SetActive(false);
            var component = go.AddComponent(type);
            foreach (var (name, value) in Assignments(assignments))
            {
                // Public and non-public instance fields are accepted, but properties are not; an
                // unknown field is reported and the remaining pairs are still applied.
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field == null)
                {
                    _out.WriteLine(typeName + " has no field " + name);
                    continue;
                }
                field.SetValue(component, Value(field.FieldType, value));
            }
            go.SetActive(true);
            _out.WriteLine("added " + typeName);
        }

        /// <summary>FIELD=VALUE pairs; a JSON value may hold spaces.</summary>
        static IEnumerable<(string, string)> Assignments(string text)
        {
            // Scans left to right: it skips spaces, takes the name up to the next =, then takes
            // the value up to the first space outside quotes, braces and brackets. For example,
            // a=1 b={"x": [1, 2]} c="hi there" gives (a, 1), (b, {"x": [1, 2]}) and (c, "hi
            // there"), with the quotes kept.
            int i = 0;
            while (i < text.Length)
            {
                while (i < text.Length && text[i] == ' ') i++;
                int eq = text.IndexOf('=', i);
                // Trailing spaces, or text with no = left, end the sequence without error.
                if (i >= text.Length || eq < 0) yield break;
                string name = text.Substring(i, eq - i);
                int end = eq + 1, depth = 0;
                bool quoted = false;
                for (; end < text.Length; end++)
                {
                    char c = text[end];
                    // end starts after =, so text[end - 1] always exists; a quote after a
                    // backslash does not toggle, so escaped quotes stay inside a JSON string.
                    if (c == '"' && text[end - 1] != '\\') quoted = !quoted;
                    else if (!quoted && (c == '{' || c == '[')) depth++;
                    else if (!quoted && (c == '}' || c == ']')) depth--;
                    else if (!quoted && depth == 0 && c == ' ') break;
                }
                yield return (name, text.Substring(eq + 1, end - eq - 1));
                // end sits on the breaking space or at the end of the text, so the next round
                // resumes there.
                i = end;
            }
        }

        /// <summary>
        /// The checks run in order: string takes the raw text with any quotes; bool and primitives
        /// parse under invariant culture; enums match names case-insensitively; components are
        /// found by name; anything else, such as a Vector2 or a list, is read as JSON, whose errors
        /// Execute reports.
        /// </summary>
        object Value(Type type, string value)
        {
            if (type == typeof(string)) return value;
            if (type == typeof(bool)) return bool.Parse(value);
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type.IsPrimitive) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (typeof(Component).IsAssignableFrom(type))
            {
                // An object of the scene by name; a prefab's name gives a new instance of it, as a
                // scene author drags a prefab into the scene.
                var go = Active(value, 0);
                if (go == null)
                {
                    var prefab = Engine.SceneObjects().FirstOrDefault(g => g.name == value)
                        ?? throw new ArgumentException("no object named " + value);
                    go = ((Component)UnityEngine.Object.Instantiate(prefab.GetComponent(type))).gameObject;
                    go.transform.SetParent(_scene.Canvas.transform, false);
                    // The clone is moved to x = -SCREEN_WIDTH/2, the same local x as Anchor_0, the
                    // centre of the first screen as Scene lays it out.
                    go.transform.localPosition = new Vector3(-RenderManager.SCREEN_WIDTH / 2f, 0, 0);
                }
                return go.GetComponent(type);
            }
            return JsonConvert.DeserializeObject(value, type);
        }

        void Dump(string name)
        {
            // Each dump opens with the game clock, so successive dumps can be told apart in time.
            _out.WriteLine("time " + Time.time.ToString("0.00", CultureInfo.InvariantCulture));
            if (name == null)
            {
                // Without a name, every object with no parent is dumped with its subtree; with a
                // name, only the first active match is dumped.
                foreach (var root in Engine.SceneObjects().Where(g => g.transform.parent == null).ToList()) Dump(root, 0);
                return;
            }
            var target = Active(name, 0);
            if (target == null) _out.WriteLine("no active object named " + name);
            else Dump(target, 0);
        }

        /// <summary>
        /// At most one decimal and no trailing zero: 12.34 prints 12.3 and 5.0 prints 5.
        /// </summary>
        static string F(float f) => f.ToString("0.#", CultureInfo.InvariantCulture);

        void Dump(GameObject go, int depth)
        {
            // An object switched off by itself is left out with its whole subtree, so the inactive
            // Prefabs holder and its templates never appear.
            if (!go.activeSelf) return;
            var rt = (RectTransform)go.transform;
            var line = new string(' ', depth * 2) + go.name + " pos=(" + F(rt.position.x) + "," + F(rt.position.y) + ")";
            // Size appears only when non-zero, and alpha, text and texture only when the matching
            // component is present, which keeps each line short.
            if (rt.sizeDelta != Vector2.zero) line += " size=(" + F(rt.sizeDelta.x) + "," + F(rt.sizeDelta.y) + ")";
            var group = go.GetComponent<CanvasGroup>();
            if (group != null) line += " alpha=" + group.alpha.ToString("0.00", CultureInfo.InvariantCulture);
            var text = go.GetComponent<Text>();
            // Newlines are escaped so each object stays on one output line.
            if (text != null) line += " text=\"" + text.text.Replace("\n", "\\n") + "\"";
            var raw = go.GetComponent<RawImage>();
            if (raw != null && raw.texture != null) line += " texture=" + raw.texture.width + "x" + raw.texture.height;
            _out.WriteLine(line);
            // Children follow in sibling order, indented two more spaces per level.
            foreach (var child in Enumerable.Range(0, rt.childCount).Select(rt.GetChild).ToList()) Dump(child.gameObject, depth + 1);
        }
    }
}
