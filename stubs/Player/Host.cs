// The Unity player's host (headless engine stand-in): the commands a person gives the running game.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    public class Host
    {
        readonly TextWriter output;

        public Host(TextWriter output)
        {
            this.output = output;
        }

        public void Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            var parts = line.Split(new[] { ' ' }, 2);
            var command = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            try
            {
                switch (command)
                {
                    case "screen":
                        output.Write(Screen());
                        output.Flush();
                        return;
                    case "tap":
                        Tap(Require(rest));
                        break;
                    case "flick":
                        Flick(rest);
                        break;
                    case "hold":
                        Hold(rest);
                        break;
                    case "type":
                        TypeText(rest);
                        break;
                    case "key":
                        if (rest != "escape") throw new ArgumentException("unknown key '" + rest + "' (only: escape)");
                        Input.PressKey(KeyCode.Escape);
                        break;
                    case "wait":
                        Engine.RunSeconds(Number(rest));
                        return;
                    // Only OnApplicationPause is sent, for both pause and resume; a Unity player
                    // on a phone also sends OnApplicationFocus when the app goes to or comes back
                    // from the background.
                    case "pause":
                        Engine.SendToAll("OnApplicationPause", true);
                        break;
                    case "resume":
                        Engine.SendToAll("OnApplicationPause", false);
                        break;
                    case "quit":
                        Engine.Quit();
                        return;
                    default:
                        throw new ArgumentException("unknown command '" + command + "'");
                }
                Engine.RunFrames(1);
            }
            catch (ArgumentException e)
            {
                output.WriteLine("error: " + e.Message);
            }
        }

        static float Number(string text)
        {
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) throw new ArgumentException("not a number: '" + text + "'");
            return value;
        }

        #region Finding objects
        public static GameObject FindObject(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            int nth = 0, open = path.EndsWith("]") ? path.LastIndexOf('[') : -1;
            if (open > 0 && int.TryParse(path.Substring(open + 1, path.Length - open - 2), out nth)) path = path.Substring(0, open);
            var go = nth == 0 ? GameObject.Find(path) : null;
            if (go != null) return go;
            var suffix = "/" + path.Trim('/');
            return Engine.Roots().SelectMany(Walk).Where(g => g.activeInHierarchy && PathOf(g).EndsWith(suffix)).ElementAtOrDefault(nth);
        }

        static GameObject Require(string path)
        {
            var go = FindObject(path);
            if (go == null) throw new ArgumentException("no active object at '" + path + "'");
            return go;
        }

        static System.Collections.Generic.IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
            {
                foreach (var g in Walk(child.gameObject)) yield return g;
            }
        }

        static string PathOf(GameObject go)
        {
            var t = go.transform;
            var path = t.name;
            while (t.parent != null)
            {
                t = t.parent;
                path = t.name + "/" + path;
            }
            return "/" + path;
        }
        #endregion

        #region Commands
        /// <summary>
        /// The named object gets the tap directly, even when another object lies over it; in a
        /// Unity player a touch goes through the event system's raycast and lands on the topmost
        /// raycast target at that point.
        /// </summary>
        static void Tap(GameObject go)
        {
            var graphics = go.GetComponentsInChildren<Graphic>();
            // Only the raycastTarget flags are checked here; in Unity a parent CanvasGroup with
            // blocksRaycasts turned off also keeps its children from taking touches, and that is
            // not checked.
            if (graphics.Length > 0 && !graphics.Any(g => g.raycastTarget)) throw new ArgumentException("'" + go.name + "' takes no touch");
            var button = go.GetComponent<Button>();
            if (button != null)
            {
                button.Press();
                return;
            }
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.Tap();
                return;
            }
            if (Gestures.Raise(go, "TapGesture")) return;
            if (Pointer.Tap(go)) return;
            bool pressed = Gestures.Raise(go, "PressGesture");
            bool released = Gestures.Raise(go, "ReleaseGesture");
            if (!pressed && !released) throw new ArgumentException("nothing to tap at '" + go.name + "'");
        }

        static void Flick(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3) throw new ArgumentException("usage: flick PATH DX DY");
            var go = Require(parts[0]);
            var vector = new Vector2(Number(parts[1]), Number(parts[2]));
            if (!Gestures.Raise(go, "FlickGesture", vector) && !Pointer.Drag(go, vector)) throw new ArgumentException("nothing to flick at '" + parts[0] + "'");
        }

        static void Hold(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) throw new ArgumentException("usage: hold PATH SECONDS");
            var go = Require(parts[0]);
            var seconds = Number(parts[1]);
            bool pressed = Gestures.Raise(go, "PressGesture");
            Engine.RunSeconds(seconds);
            bool held = Gestures.Raise(go, "LongPressGesture");
            Gestures.Raise(go, "ReleaseGesture");
            if (!held && !pressed) throw new ArgumentException("nothing to hold at '" + parts[0] + "'");
        }

        static void TypeText(string rest)
        {
            var parts = rest.Split(new[] { ' ' }, 2);
            if (parts.Length < 1 || parts[0].Length == 0) throw new ArgumentException("usage: type PATH TEXT");
            var go = Require(parts[0]);
            var dropdown = go.GetComponent<Dropdown>();
            if (dropdown != null)
            {
                int index = dropdown.options.FindIndex(o => o.text == (parts.Length > 1 ? parts[1] : ""));
                if (index < 0) throw new ArgumentException("no option '" + (parts.Length > 1 ? parts[1] : "") + "' at '" + parts[0] + "'");
                dropdown.value = index;
                return;
            }
            var field = go.GetComponent<InputField>();
            if (field == null) throw new ArgumentException("no input field at '" + parts[0] + "'");
            if (!field.IsInteractable()) throw new ArgumentException("the input field at '" + parts[0] + "' is not interactable");
            field.text = parts.Length > 1 ? parts[1] : "";
            field.onEndEdit.Invoke(field.text);
        }
        #endregion

        #region Screen
        public static string Screen()
        {
            var sb = new StringBuilder();
            sb.AppendLine("== " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            foreach (var root in Engine.Roots())
            {
                if (root.activeInHierarchy) Describe(root, 0, sb);
            }
            return sb.ToString();
        }

        static void Describe(GameObject go, int depth, StringBuilder sb)
        {
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            var state = State(go);
            if (state.Length > 0) sb.Append(' ').Append(state);
            sb.AppendLine();
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeInHierarchy) Describe(child.gameObject, depth + 1, sb);
            }
        }

        static string State(GameObject go)
        {
            var parts = new System.Collections.Generic.List<string>();
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled) parts.Add("text=\"" + (text.text ?? "").Replace("\n", "\\n") + "\"");
            var toggle = go.GetComponent<Toggle>();
            if (toggle != null) parts.Add("isOn=" + toggle.isOn.ToString().ToLowerInvariant());
            var button = go.GetComponent<Button>();
            if (button != null) parts.Add("button" + (button.interactable ? "" : " (not interactable)"));
            var slider = go.GetComponent<Slider>();
            if (slider != null) parts.Add("value=" + slider.value.ToString(CultureInfo.InvariantCulture));
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.sprite != null) parts.Add("sprite=" + image.sprite.name);
            var spriteRenderer = go.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null && spriteRenderer.sprite != null) parts.Add("sprite=" + spriteRenderer.sprite.name);
            var textMesh = go.GetComponent<TMPro.TextMeshPro>();
            if (textMesh != null) parts.Add("text=\"" + (textMesh.text ?? "") + "\"");
            var input = go.GetComponent<InputField>();
            if (input != null) parts.Add("input=\"" + input.text + "\"");
            parts.AddRange(Gestures.Describe(go));
            return parts.Count == 0 ? "" : "[" + string.Join(", ", parts) + "]";
        }
        #endregion
    }
}
