// The Unity player's part (a stand-in): loads scene 0, runs the frames and carries out typed commands in place of mouse and keyboard.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The player: registers the scene builders, loads scene 0 and runs frames paced in real time. Commands read from standard
    /// input, one a line, wait in a queue and run between frames, one a frame; the end of the input ends the player once they ran.
    /// </summary>
    public static class Program
    {
        const float FrameTime = 1f / 60f;

        const string Help = @"Commands (a path is /-separated object names from a root, e.g. Canvas/SceneSelection/SolarSystem,
or a unique end of one, e.g. SolarSystem; path#n takes the n-th of same-named objects; quote a path that holds spaces):
  tree [path]                   the active objects, indented, with what they show
  click <path> [right|middle]   click a button, toggle or other click handler (or the first one above the object)
  type <path> <text>            type into an input field and press Enter (value changed, submit, end edit)
  toggle <path> on|off          set a toggle
  slider <path> <value>         set a slider
  dropdown <path> <index|text>  choose a dropdown option
  key <KeyCode>                 press a key for one frame
  down <KeyCode>, up <KeyCode>  hold a key or mouse button down, release it (the UI object under the pointer hears the
                                mouse button's pointer-down; the one that heard it, its pointer-up)
  axis <name> <value>           hold an input axis (Horizontal, Vertical, Camera Roll, ...) at the value; 0 sets it at rest
  mouse <x> <y> | mouse <path>  move the pointer to a screen point, or onto an object as the camera that shows it sees it
  hover [path]                  put the pointer over an object (UI raycasts find it, pointer-enter handlers hear it), or off the screen
  scroll <clicks>               turn the mouse wheel for one frame (up is positive)
  answer <file path>            answer the open file dialog with a path
  cancel                        cancel the open file dialog
  run <seconds>                 run frames for that long
  quit                          close the player";

        public static void Main(string[] args)
        {
            Console.WriteLine($"EVRAFEN player (Unity player stand-in). Data: {Application.dataPath}; persistent data: {Application.persistentDataPath}. Type help for the commands.");
            RegisterScenes();
            SceneManager.LoadScene(0);
            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                {
                    commands.Add(line);
                }
                commands.CompleteAdding();
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            double next = 0;
            while (!FrameRunner.QuitRequested && !commands.IsCompleted)
            {
                FrameRunner.Step(FrameTime);
                if (commands.TryTake(out string line))
                {
                    if (Console.IsInputRedirected)
                    {
                        Console.WriteLine("> " + line);
                    }
                    string said = Execute(line);
                    if (said.Length > 0)
                    {
                        Console.WriteLine(said);
                    }
                }
                next = Math.Max(next + FrameTime, clock.Elapsed.TotalSeconds - 0.1);
                int wait = (int)((next - clock.Elapsed.TotalSeconds) * 1000);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
            FrameRunner.Shutdown();
            Console.WriteLine("Player closed.");
            // The player's process ends with it, as Unity's does, worker threads included (OverPassController's)
            Environment.Exit(0);
        }

        /// <summary>The scenes that the scripts load, by build index and name.</summary>
        public static void RegisterScenes()
        {
            SceneManager.RegisterScene(0, "Splash", SplashScene.Build);
            SceneManager.RegisterScene(1, "Login", LoginScene.Build);
            SceneManager.RegisterScene(2, "EvrafenScene", MainScene.Build);
            SceneManager.RegisterScene(3, "SatelliteFactory", FactoryScene.Build);
        }

        /// <summary>Carries out one command line and says what it did, or plainly why it did nothing.</summary>
        public static string Execute(string line)
        {
            string rest = line.Trim();
            string command = Next(ref rest).ToLowerInvariant();
            try
            {
                switch (command)
                {
                    case "":
                        return "";
                    case "help":
                        return Help;
                    case "tree":
                        return Tree(rest.Length == 0 ? null : Find(Next(ref rest)));
                    case "click":
                        return Click(Find(Next(ref rest)), rest);
                    case "type":
                        return TypeInto(Find(Next(ref rest)), rest);
                    case "toggle":
                        return SetToggle(Find(Next(ref rest)), rest);
                    case "slider":
                        return SetSlider(Find(Next(ref rest)), rest);
                    case "dropdown":
                        return SetDropdown(Find(Next(ref rest)), rest);
                    case "key":
                        KeyCode key = KeyOf(rest);
                        Input.PressKey(key);
                        return $"Pressed {key} for the next frame.";
                    case "down":
                        return Hold(KeyOf(rest));
                    case "up":
                        return Release(KeyOf(rest));
                    case "axis":
                        int space = rest.LastIndexOf(' ');
                        if (space < 1 || !float.TryParse(rest.Substring(space + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float axisValue))
                        {
                            return $"axis needs a name and a value (axis Horizontal 1), not '{rest}'.";
                        }
                        string axis = rest.Substring(0, space).Trim('"');
                        Input.SetAxis(axis, axisValue);
                        return axisValue == 0 ? $"{axis} is at rest." : $"{axis} is held at {axisValue.ToString(CultureInfo.InvariantCulture)} (axis {axis} 0 sets it at rest).";
                    case "scroll":
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float clicks))
                        {
                            return $"scroll needs a number of clicks, not '{rest}'.";
                        }
                        Input.mouseScrollDelta = new Vector2(0f, clicks);
                        return $"Turned the wheel {rest} for the next frame.";
                    case "hover":
                        return Hover(rest.Length == 0 ? null : Find(Next(ref rest)));
                    case "mouse":
                        return Point(rest);
                    case "answer":
                        return FileDialog.Answer(rest.Trim('"'));
                    case "cancel":
                        return FileDialog.Cancel();
                    case "run":
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
                        {
                            return $"run needs a number of seconds, not '{rest}'.";
                        }
                        FrameRunner.Run(seconds);
                        return $"Ran {seconds} s (game time {Time.time:0.00} s).";
                    case "quit":
                        Application.Quit();
                        return "Quitting.";
                    default:
                        return $"Unknown command '{command}' (help lists the commands).";
                }
            }
            catch (Refused e)
            {
                return e.Message;
            }
            catch (Exception e)
            {
                e = e is System.Reflection.TargetInvocationException { InnerException: Exception inner } ? inner : e;
                return $"{command}: the scripts threw {e.GetType().Name}: {e.Message}";
            }
        }

        /// <summary>The next word, or a "quoted" run of words, taken off the front of the line.</summary>
        static string Next(ref string rest)
        {
            int end = rest.StartsWith('"') ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            string word = end < 0 ? rest.Trim('"') : rest.Substring(rest.StartsWith('"') ? 1 : 0, end - (rest.StartsWith('"') ? 1 : 0));
            rest = end < 0 ? "" : rest.Substring(end + 1).Trim();
            return word;
        }

        /// <summary>The active object at the path from a root, else the one active object whose path ends with it;
        /// a path ending in #n takes the n-th of several same-named matches (pooled or cloned items), in tree order.</summary>
        static GameObject Find(string path)
        {
            int hash = path.LastIndexOf('#');
            int nth = hash > 0 && int.TryParse(path.Substring(hash + 1), out int n) && n > 0 ? n : 0;
            path = (nth > 0 ? path.Substring(0, hash) : path).Trim('/');
            if (path.Length == 0)
            {
                throw new Refused("No path given.");
            }
            var found = new List<KeyValuePair<string, GameObject>>();
            void Walk(GameObject go, string at)
            {
                if (go.activeSelf)
                {
                    found.Add(new KeyValuePair<string, GameObject>(at, go));
                    foreach (Transform child in go.transform)
                    {
                        Walk(child.gameObject, at + "/" + child.name);
                    }
                }
            }
            foreach (GameObject root in FrameRunner.Roots())
            {
                Walk(root, root.name);
            }
            var exact = found.Where(f => f.Key == path).ToList();
            var matches = exact.Count > 0 ? exact : found.Where(f => f.Key.EndsWith("/" + path)).ToList();
            if (nth == 0 && matches.Count == 1 || nth > 0 && nth <= matches.Count)
            {
                return matches[Math.Max(nth, 1) - 1].Value;
            }
            throw new Refused(matches.Count == 0 ? $"No active object at '{path}'."
                : $"'{path}' matches {matches.Count} objects: {string.Join(", ", matches.Select(m => m.Key))}.");
        }

        static string PathOf(GameObject go)
        {
            Transform parent = go.transform.parent;
            return parent == null ? go.name : PathOf(parent.gameObject) + "/" + go.name;
        }

        static string Tree(GameObject top)
        {
            var text = new StringBuilder();
            foreach (GameObject root in top != null ? new[] { top } : FrameRunner.Roots())
            {
                Print(root, 0, text, top != null ? int.MaxValue : 160, top != null);
            }
            string dialog = FileDialog.Describe();
            if (dialog != null)
            {
                text.AppendLine(dialog);
            }
            if (GUIUtility.systemCopyBuffer.Length > 0)
            {
                text.AppendLine("Clipboard: " + Quote(GUIUtility.systemCopyBuffer));
            }
            return text.Length == 0 ? "Nothing active shows anything." : text.ToString().TrimEnd();
        }

        /// <summary>Prints an active object that shows something or holds a control or script, or has such a descendant, and its children.
        /// An object that shows nothing itself and has one such child is printed on the child's line (<c>Holder/Panel/Text "..."</c>).</summary>
        static bool Print(GameObject go, int depth, StringBuilder text, int limit, bool always, string prefix = "")
        {
            // a UI panel turned edge-on to the screen (a page turned away) shows nothing
            if (!go.activeSelf || !always && go.transform is RectTransform && Mathf.Abs((go.transform.rotation * Vector3.forward).z) < 0.01f)
            {
                return false;
            }
            string shows = Shows(go, limit);
            var printed = new List<GameObject>();
            var children = new StringBuilder();
            foreach (Transform child in go.transform)
            {
                if (Print(child.gameObject, depth + 1, children, limit, false))
                {
                    printed.Add(child.gameObject);
                }
            }
            // an image's colour is shown on an object printed for what it shows or holds
            Graphic image = (Graphic)go.GetComponent<Image>() ?? go.GetComponent<RawImage>();
            string colour = image != null && image.enabled ? Colour(image) : "";
            colour = colour.Length > 0 ? $" [image{colour}]" : "";
            if (shows.Length == 0 && !always && printed.Count == 1 && colour.Length == 0)
            {
                return Print(printed[0], depth, text, limit, false, prefix + go.name + "/");
            }
            if (shows.Length == 0 && !always && printed.Count == 0)
            {
                return false;
            }
            text.Append(' ', depth * 2).Append(prefix).Append(go.name).Append(colour).Append(shows).AppendLine().Append(children);
            return true;
        }

        /// <summary>What an object shows: its project scripts, controls with their values and its text.</summary>
        static string Shows(GameObject go, int limit)
        {
            var parts = new List<string>();
            string scripts = string.Join(", ", go.GetComponents<MonoBehaviour>().Where(m => m.GetType().Assembly != typeof(GameObject).Assembly).Select(m => m.GetType().Name));
            if (scripts.Length > 0)
            {
                parts.Add("{" + scripts + "}");
            }
            foreach (Component c in go.GetComponents<Component>())
            {
                string shown = c switch
                {
                    Button _ => "[button]",
                    Toggle t => $"[toggle {(t.isOn ? "on" : "off")}]",
                    InputField f => $"[input {Quote(f.contentType == InputField.ContentType.Password ? new string('*', f.text.Length) : f.text)}]",
                    TMP_InputField f => $"[input {Quote(f.contentType == TMP_InputField.ContentType.Password ? new string('*', f.text.Length) : f.text)}]",
                    Slider s => $"[slider {s.value.ToString(CultureInfo.InvariantCulture)} in {s.minValue.ToString(CultureInfo.InvariantCulture)}..{s.maxValue.ToString(CultureInfo.InvariantCulture)}]",
                    Dropdown d => Choice(d.value, d.options.Select(o => o.text)),
                    TMP_Dropdown d => Choice(d.value, d.options.Select(o => o.text)),
                    MeshCollider _ => $"[3D at {Xyz(go.transform.localPosition, "0.00")} rotation {Xyz(go.transform.localEulerAngles, "0")} scale {Xyz(go.transform.localScale, "0.00")}]",
                    Text t when t.enabled && t.text.Length > 0 => Quote(t.text, limit) + Colour(t),
                    TMP_Text t when t.enabled && (t.text ?? "").Length > 0 => Quote(t.text, limit) + Colour(t),
                    ParticleSystem p => p.isPlaying ? "[particles playing]" : "[particles]",
                    ChartAndGraph.GraphChartBase g => "[chart " + string.Join(", ", g.DataSource.Categories.Select(c => $"{c.Key}: {c.Value.Points.Count} points"
                        + (c.Value.Points.Count > 0 ? $" {c.Value.Points.Min(p => p.Y).ToString("G4", CultureInfo.InvariantCulture)}..{c.Value.Points.Max(p => p.Y).ToString("G4", CultureInfo.InvariantCulture)}" : ""))) + "]",
                    _ => null
                };
                if (shown != null)
                {
                    parts.Add(c is Selectable sel && !sel.IsInteractable() ? shown.Insert(shown.Length - 1, " disabled") : shown);
                }
            }
            return parts.Count == 0 ? "" : " " + string.Join(" ", parts);
        }

        /// <summary>A text's or image's colour where it is not the default white (the scripts set it; the scenes leave it white): #RRGGBB, with AA if not opaque.</summary>
        static string Colour(Graphic g)
        {
            Color32 c = g.color;
            return g.color == Color.white ? "" : $" #{c.r:X2}{c.g:X2}{c.b:X2}" + (c.a < 255 ? $"{c.a:X2}" : "");
        }

        /// <summary>A 3D object's local placement, as the inspector shows it.</summary>
        static string Xyz(Vector3 v, string format) => $"({v.x.ToString(format, CultureInfo.InvariantCulture)}, {v.y.ToString(format, CultureInfo.InvariantCulture)}, {v.z.ToString(format, CultureInfo.InvariantCulture)})";

        static string Choice(int value, IEnumerable<string> options)
        {
            var list = options.ToList();
            return $"[dropdown {value} {Quote(value < list.Count ? list[value] : "")} of {string.Join(" | ", list)}]";
        }

        static string Quote(string s, int limit = 160)
        {
            s = s.Replace("\r", "").Replace("\n", "\\n");
            return "\"" + (s.Length > limit ? s.Substring(0, limit) + "..." : s) + "\"";
        }

        /// <summary>Sends a click (left, or the given right or middle button) to the click handlers of the object, or of the nearest parent that has some, as Unity's event system does.</summary>
        static string Click(GameObject go, string button = "")
        {
            if (!Enum.TryParse(button.Length == 0 ? "Left" : button, true, out PointerEventData.InputButton pressed) || !Enum.IsDefined(pressed) || char.IsDigit(button.FirstOrDefault()))
            {
                return $"click takes left, right or middle, not '{button}'.";
            }
            (GameObject target, List<IPointerClickHandler> handlers) = Nearest<IPointerClickHandler>(go);
            if (target == null)
            {
                return $"{PathOf(go)} has nothing to click.";
            }
            Usable(target);
            var data = new PointerEventData(EventSystem.current) { button = pressed, pointerEnter = target };
            foreach (IPointerClickHandler handler in handlers)
            {
                handler.OnPointerClick(data);
            }
            Toggle toggle = target.GetComponent<Toggle>();
            return $"Clicked {PathOf(target)}" + (pressed != PointerEventData.InputButton.Left ? $" with the {button.ToLowerInvariant()} button" : "") + (toggle != null ? $" (now {(toggle.isOn ? "on" : "off")})." : ".");
        }

        /// <summary>The object, or its nearest parent, that has enabled handlers of the event, with them, as Unity's event system finds it; none if no object has.</summary>
        static (GameObject, List<T>) Nearest<T>(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                var handlers = t.gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count > 0)
                {
                    return (t.gameObject, handlers);
                }
            }
            return (null, null);
        }

        /// <summary>Types the text into the input field (its value-changed event fires on a change), then submits it and ends the edit.</summary>
        static string TypeInto(GameObject go, string text)
        {
            if (go.GetComponent<InputField>() is InputField field)
            {
                Usable(go);
                field.text = text;
                field.onSubmit.Invoke(field.text);
                field.onEndEdit.Invoke(field.text);
            }
            else if (go.GetComponent<TMP_InputField>() is TMP_InputField tmp)
            {
                Usable(go);
                tmp.text = text;
                tmp.onSubmit.Invoke(tmp.text);
                tmp.onEndEdit.Invoke(tmp.text);
            }
            else
            {
                throw new Refused($"{PathOf(go)} is not an input field.");
            }
            return $"Typed {Quote(text)} into {PathOf(go)}.";
        }

        static KeyCode KeyOf(string name)
        {
            if (!Enum.TryParse(name, true, out KeyCode key) || !Enum.IsDefined(key) || name.Length == 0 || char.IsDigit(name[0]))
            {
                throw new Refused($"Unknown key '{name}'. Keys: {string.Join(", ", Enum.GetNames<KeyCode>().Skip(1))}.");
            }
            return key;
        }

        /// <summary>The UI object that heard each held mouse button's pointer-down, which hears its pointer-up.</summary>
        static readonly Dictionary<KeyCode, GameObject> pressed = new Dictionary<KeyCode, GameObject>();

        /// <summary>Holds a key or mouse button down; a mouse button's pointer-down goes to the nearest object, from the one under the
        /// pointer up, that handles it, as Unity's event system sends it.</summary>
        static string Hold(KeyCode key)
        {
            Input.HoldKey(key);
            string said = $"Holding {key} down (up {key} releases it).";
            (GameObject target, List<IPointerDownHandler> handlers) = Nearest<IPointerDownHandler>(key >= KeyCode.Mouse0 ? EventSystem.PointerOver : null);
            if (target == null)
            {
                return said;
            }
            pressed[key] = target;
            handlers.ForEach(h => h.OnPointerDown(PointerData(key)));
            return said + $" Pointer down on {PathOf(target)}.";
        }

        static string Release(KeyCode key)
        {
            Input.ReleaseKey(key);
            if (pressed.Remove(key, out GameObject go) && go != null)
            {
                foreach (IPointerUpHandler handler in go.GetComponents<IPointerUpHandler>())
                {
                    handler.OnPointerUp(PointerData(key));
                }
                return $"Released {key}. Pointer up on {PathOf(go)}.";
            }
            return $"Released {key}.";
        }

        static PointerEventData PointerData(KeyCode button) => new PointerEventData(EventSystem.current)
        {
            button = (PointerEventData.InputButton)(button - KeyCode.Mouse0), position = Input.mousePosition, pointerEnter = EventSystem.PointerOver,
            pointerCurrentRaycast = new RaycastResult { gameObject = EventSystem.PointerOver }
        };

        /// <summary>The camera that shows the object: the exploded view's parts are seen by its own camera, the rest by the main camera.</summary>
        static Camera Seeing(GameObject go) => go.GetComponentInParent<ExplodedView>() != null
            ? UnityEngine.Object.FindObjectOfType<ExplodedViewCamera>()?.GetComponent<Camera>() : Camera.main;

        /// <summary>Puts the pointer over the object, as the event system does when it comes over it: the pointer-exit handlers of the object
        /// it leaves and the pointer-enter handlers of the object and its parents are told, and UI raycasts find it; null takes it off.</summary>
        static string Hover(GameObject go)
        {
            var data = new PointerEventData(EventSystem.current) { pointerEnter = go, pointerCurrentRaycast = new RaycastResult { gameObject = go } };
            if (EventSystem.PointerOver != null)
            {
                foreach (IPointerExitHandler handler in EventSystem.PointerOver.GetComponentsInParent<IPointerExitHandler>())
                {
                    handler.OnPointerExit(data);
                }
            }
            EventSystem.PointerOver = go;
            if (go == null)
            {
                Input.mousePosition = new Vector3(-1f, -1f, 0f);
                return "The pointer is off the screen.";
            }
            // The pointer moves onto the object (UI objects are not laid out: a pixel aside from where it was, if that is the object's point)
            Camera camera = go.transform is RectTransform ? null : Seeing(go);
            Vector3 p = camera == null ? go.transform.position : camera.WorldToScreenPoint(go.transform.position);
            Input.mousePosition = new Vector3(p.x + (Input.mousePosition.x == p.x ? 1f : 0f), p.y, 0f);
            data.position = Input.mousePosition;
            foreach (IPointerEnterHandler handler in go.GetComponentsInParent<IPointerEnterHandler>())
            {
                handler.OnPointerEnter(data);
            }
            return $"Pointer over {PathOf(go)}.";
        }

        /// <summary>Moves the pointer to "x y" in screen pixels, or onto the object at the path as the camera that shows it sees it.</summary>
        static string Point(string to)
        {
            string[] xy = to.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            {
                Input.mousePosition = new Vector3(x, y, 0f);
            }
            else
            {
                GameObject go = Find(Next(ref to));
                Camera camera = Seeing(go) ?? throw new Refused("No camera sees the object.");
                Vector3 p = camera.WorldToScreenPoint(go.transform.position);
                Input.mousePosition = new Vector3(p.x, p.y, 0f);
            }
            return $"Pointer at ({Input.mousePosition.x.ToString("0", CultureInfo.InvariantCulture)}, {Input.mousePosition.y.ToString("0", CultureInfo.InvariantCulture)}).";
        }

        static string SetToggle(GameObject go, string state)
        {
            Toggle toggle = go.GetComponent<Toggle>() ?? throw new Refused($"{PathOf(go)} is not a toggle.");
            if (state != "on" && state != "off")
            {
                return "toggle needs on or off.";
            }
            Usable(go);
            toggle.isOn = state == "on";
            return $"{PathOf(go)} is {(toggle.isOn ? "on" : "off")}.";
        }

        static string SetSlider(GameObject go, string value)
        {
            Slider slider = go.GetComponent<Slider>() ?? throw new Refused($"{PathOf(go)} is not a slider.");
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
            {
                return $"slider needs a number, not '{value}'.";
            }
            Usable(go);
            slider.value = v;
            return $"{PathOf(go)} is {slider.value.ToString(CultureInfo.InvariantCulture)}.";
        }

        static string SetDropdown(GameObject go, string choice)
        {
            if (go.GetComponent<Dropdown>() is Dropdown dropdown)
            {
                Usable(go);
                dropdown.value = Option(dropdown.options.Select(o => o.text).ToList(), choice);
                return $"{PathOf(go)} shows option {dropdown.value}, {Quote(dropdown.options[dropdown.value].text)}.";
            }
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown tmp)
            {
                Usable(go);
                tmp.value = Option(tmp.options.Select(o => o.text).ToList(), choice);
                return $"{PathOf(go)} shows option {tmp.value}, {Quote(tmp.options[tmp.value].text)}.";
            }
            throw new Refused($"{PathOf(go)} is not a dropdown.");
        }

        /// <summary>The option's index, given as a number or as its text.</summary>
        static int Option(List<string> options, string choice)
        {
            int index = int.TryParse(choice, out int i) && i >= 0 && i < options.Count ? i
                : options.FindIndex(o => string.Equals(o, choice, StringComparison.OrdinalIgnoreCase));
            return index >= 0 ? index : throw new Refused($"No option '{choice}'; the options are: {string.Join(" | ", options)}.");
        }

        /// <summary>A user can only work a control that is interactable.</summary>
        static void Usable(GameObject go)
        {
            if (go.GetComponent<Selectable>() is Selectable s && !s.IsInteractable())
            {
                throw new Refused($"{PathOf(go)} is not interactable.");
            }
        }

        /// <summary>A command that cannot be done; its message says why.</summary>
        sealed class Refused : Exception
        {
            public Refused(string message) : base(message)
            {
            }
        }

        /// <summary>The open dialog of the SimpleFileBrowser stand-in.</summary>
        static class FileDialog
        {
            public static string Describe() => FileBrowser.IsOpen ? $"File dialog open: {FileBrowser.Title} in {FileBrowser.InitialPath ?? "the working folder"} (answer <path> or cancel)" : null;

            public static string Answer(string path)
            {
                if (!FileBrowser.IsOpen)
                {
                    return "No file dialog is open.";
                }
                return FileBrowser.Answer(path) ?? $"Answered the file dialog with {path}.";
            }

            public static string Cancel()
            {
                if (!FileBrowser.IsOpen)
                {
                    return "No file dialog is open.";
                }
                FileBrowser.Cancel();
                return "Cancelled the file dialog.";
            }
        }
    }
}
