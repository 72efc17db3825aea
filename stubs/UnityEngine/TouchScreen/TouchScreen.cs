// Stand-in for the device's touch screen and keys: input lines that act on the UI through the same
// events a tap or a key raises, and a dump of what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Runs one input line:
	/// <c>click PATH [X Y]</c> (a tap: pointer down, up and click on the object's handlers, at its centre or
	/// at the point X across and Y up the object, each from 0 to 1),
	/// <c>type PATH TEXT</c> (focus the InputField, set its text, end the edit: onValueChanged then onEndEdit),
	/// <c>toggle PATH</c> (flip the Toggle), <c>select PATH N</c> (choose Dropdown option N),
	/// <c>drag PATH DX DY</c> (a swipe from the object's centre by DX, DY screen pixels, y up: begin drag,
	/// drag over a few frames, end drag on the object's drag handlers),
	/// <c>back</c> (the Android back key, KeyCode.Escape, down in the next frame), <c>wait SECONDS</c>
	/// (run the player loop that long), <c>dump</c> (print the active hierarchy under the canvas with each
	/// Text, InputField and Toggle value), <c>quit</c>. After each command other than wait, dump and quit a
	/// few frames run so the UI reacts. PATH is the hierarchy path under the canvas (the first root object
	/// with a Canvas), with or without the canvas's own name first, e.g. <c>UI/Views/LoginView/login</c>;
	/// failing that, its last segment names the first active object of that name in hierarchy order.
	/// A segment <c>NAME[N]</c> names the N-th (from 0) active child of that name, for rows cloned from one template.
	/// A PATH with spaces is written in double quotes.
	/// </summary>
	public static class TouchScreen
	{
		/// <summary>Frames run after a command so the UI reacts.</summary>
		public const int FramesAfterCommand = 3;

		/// <summary>Runs the line, writing results and problems to output; false on quit.</summary>
		public static bool Execute(string line, TextWriter output)
		{
			string rest = (line ?? "").Trim();
			string cmd = NextToken(ref rest);
			if (cmd.Length == 0) return true;
			switch (cmd.ToLowerInvariant())
			{
				case "quit":
					return false;
				case "dump":
					Dump(output);
					return true;
				case "wait":
				{
					float seconds;
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
					{
						output.WriteLine("wait: expected SECONDS");
						return true;
					}
					PlayerLoop.RunFor(seconds);
					return true;
				}
				case "back":
					Input.PressKey(KeyCode.Escape);
					break;
				case "click":
				{
					Vector2 at;
					bool point = TrailingPair(ref rest, out at);
					if (point && (at.x < 0 || at.x > 1 || at.y < 0 || at.y > 1)) { output.WriteLine("click: X and Y go from 0 to 1"); return true; }
					var go = Resolve(rest, output);
					if (go != null) Click(go, point ? at : (Vector2?)null, output);
					break;
				}
				case "drag":
				{
					Vector2 by;
					if (!TrailingPair(ref rest, out by)) { output.WriteLine("drag: expected PATH DX DY"); return true; }
					var go = Resolve(rest, output);
					if (go != null) Drag(go, by, output);
					break;
				}
				case "type":
				{
					string path = NextToken(ref rest);
					var go = Resolve(path, output);
					if (go != null) Type(go, path, rest, output);
					break;
				}
				case "toggle":
				{
					var go = Resolve(rest, output);
					if (go == null) break;
					var t = First<Toggle>(go);
					if (t == null) output.WriteLine("toggle: " + rest + " has no Toggle");
					else if (!t.IsActive() || !t.IsInteractable()) output.WriteLine("toggle: " + rest + " is not interactable");
					else Handle(() => t.isOn = !t.isOn);
					break;
				}
				case "select":
				{
					string path = NextToken(ref rest);
					int n;
					if (!int.TryParse(rest.Trim(), out n)) { output.WriteLine("select: expected PATH N"); return true; }
					var go = Resolve(path, output);
					if (go == null) break;
					var d = First<Dropdown>(go);
					if (d == null) output.WriteLine("select: " + path + " has no Dropdown");
					else if (!d.IsActive() || !d.IsInteractable()) output.WriteLine("select: " + path + " is not interactable");
					else if (n < 0 || n >= d.options.Count) output.WriteLine("select: " + path + " has " + d.options.Count + " options");
					else Handle(() => d.value = n);
					break;
				}
				default:
					output.WriteLine("unknown command: " + cmd + " (click PATH [X Y], type PATH TEXT, toggle PATH, select PATH N, drag PATH DX DY, back, wait SECONDS, dump, quit)");
					return true;
			}
			for (int i = 0; i < FramesAfterCommand; i++) PlayerLoop.Frame();
			return true;
		}

		static string NextToken(ref string rest)
		{
			rest = rest.TrimStart();
			string token;
			if (rest.StartsWith("\""))
			{
				int end = rest.IndexOf('"', 1);
				if (end < 0) end = rest.Length;
				token = rest.Substring(1, Math.Max(0, end - 1));
				rest = end + 1 < rest.Length ? rest.Substring(end + 1) : "";
			}
			else
			{
				int sp = rest.IndexOf(' ');
				token = sp < 0 ? rest : rest.Substring(0, sp);
				rest = sp < 0 ? "" : rest.Substring(sp + 1);
			}
			if (rest.StartsWith(" ")) rest = rest.Substring(1);
			return token;
		}

		/// <summary>Takes two numbers off the end of rest, after a PATH.</summary>
		static bool TrailingPair(ref string rest, out Vector2 pair)
		{
			pair = Vector2.zero;
			string[] words = rest.Trim().Split(' ');
			float x, y;
			if (words.Length < 3
				|| !float.TryParse(words[words.Length - 2], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
				|| !float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
				return false;
			pair = new Vector2(x, y);
			rest = string.Join(" ", words, 0, words.Length - 2);
			return true;
		}

		/// <summary>Runs what an input raises; a handler that throws is logged, as Unity's event system does.</summary>
		static void Handle(Action raise)
		{
			try { raise(); } catch (Exception ex) { Debug.LogException(ex); }
		}

		static T First<T>(GameObject go) where T : Component
		{
			var cs = go.GetComponents<T>();
			return cs.Length > 0 ? cs[0] : null;
		}

		/// <summary>The first root GameObject with a Canvas.</summary>
		static GameObject Canvas()
		{
			foreach (var go in SceneManager.GetActiveScene().GetRootGameObjects())
				if (go.GetComponents<Canvas>().Length > 0) return go;
			return null;
		}

		static GameObject Resolve(string path, TextWriter output)
		{
			path = (path ?? "").Trim().Trim('"').Trim('/');
			var canvas = Canvas();
			if (canvas == null) { output.WriteLine("no canvas"); return null; }
			if (path.Length == 0) { output.WriteLine("expected PATH"); return null; }
			Transform t = ActivePath(canvas.transform, path.Split('/'), 0);
			if (t == null && path.StartsWith(canvas.name + "/"))
				t = ActivePath(canvas.transform, path.Substring(canvas.name.Length + 1).Split('/'), 0);
			if (t == null && path == canvas.name) t = canvas.transform;
			if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			string last = path.Substring(path.LastIndexOf('/') + 1);
			var found = FindActive(canvas.transform, last);
			if (found == null) output.WriteLine("no active object " + path);
			return found;
		}

		/// <summary>The first path of active objects named by parts from t down, so hidden templates of the
		/// same name are passed over.</summary>
		static Transform ActivePath(Transform t, string[] parts, int i)
		{
			if (i == parts.Length) return t;
			string name = parts[i];
			int open = name.LastIndexOf('['), n, nth = -1;
			if (open > 0 && name.EndsWith("]") && int.TryParse(name.Substring(open + 1, name.Length - open - 2), out n))
			{
				name = name.Substring(0, open);
				nth = n;
			}
			for (int c = 0; c < t.childCount; c++)
			{
				var child = t.GetChild(c);
				if (child.gameObject.name != name || !child.gameObject.activeInHierarchy) continue;
				if (nth > 0) { nth--; continue; }
				if (nth == 0) return ActivePath(child, parts, i + 1);
				var found = ActivePath(child, parts, i + 1);
				if (found != null) return found;
			}
			return null;
		}

		static GameObject FindActive(Transform t, string name)
		{
			if (!t.gameObject.activeInHierarchy) return null;
			if (t.gameObject.name == name) return t.gameObject;
			for (int i = 0; i < t.childCount; i++)
			{
				var g = FindActive(t.GetChild(i), name);
				if (g != null) return g;
			}
			return null;
		}

		static string PathOf(GameObject go)
		{
			var parts = new List<string>();
			for (var t = go.transform; t != null; t = t.parent) parts.Insert(0, t.gameObject.name);
			return string.Join("/", parts);
		}

		/// <summary>The object itself or its nearest ancestor with an active handler of type T, as Unity's
		/// ExecuteEvents.GetEventHandler finds it.</summary>
		static GameObject HandlerObject<T>(GameObject go) where T : class
		{
			for (var t = go.transform; t != null; t = t.parent)
				foreach (var c in t.GetComponents<T>())
					if (!(c is Behaviour b) || b.isActiveAndEnabled) return t.gameObject;
			return null;
		}

		static void Send<T>(GameObject go, Action<T> call) where T : class
		{
			if (go == null) return;
			foreach (var c in go.GetComponents<T>())
			{
				if (c is Behaviour b && !b.isActiveAndEnabled) continue;
				Handle(() => call(c));
			}
		}

		/// <summary>A pointer at the object's centre, or at the point at (0 to 1 across and up) inside it.</summary>
		static PointerEventData Pointer(GameObject go, Vector2? at)
		{
			var rt = go.transform as RectTransform;
			Vector2 position = Vector2.zero;
			if (rt != null && at.HasValue)
			{
				Rect r = rt.rect;
				position = rt.TransformPoint(new Vector3(r.xMin + at.Value.x * r.width, r.yMin + at.Value.y * r.height));
			}
			else if (rt != null) position = rt.position;
			return new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = position, pressPosition = position };
		}

		/// <summary>A finger pressed on the object moves by `by` over a few frames and lifts: the drag handler
		/// above it gets begin drag, drag each frame and end drag, as ExecuteEvents finds it.</summary>
		static void Drag(GameObject go, Vector2 by, TextWriter output)
		{
			var target = HandlerObject<IDragHandler>(go);
			if (target == null) { output.WriteLine("drag: nothing on " + PathOf(go) + " takes a drag"); return; }
			var data = Pointer(go, null);
			data.pointerDrag = target;
			data.rawPointerPress = go;
			Send<IInitializePotentialDragHandler>(target, h => h.OnInitializePotentialDrag(data));
			data.delta = by / FramesAfterCommand;
			data.dragging = true;
			Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
			for (int i = 0; i < FramesAfterCommand; i++)
			{
				data.position += data.delta;
				Send<IDragHandler>(target, h => h.OnDrag(data));
				PlayerLoop.Frame();
			}
			data.dragging = false;
			Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
		}

		static void Click(GameObject go, Vector2? at, TextWriter output)
		{
			var clickTarget = HandlerObject<IPointerClickHandler>(go);
			var downTarget = HandlerObject<IPointerDownHandler>(go);
			if (clickTarget == null && downTarget == null) { output.WriteLine("click: nothing on " + PathOf(go) + " takes a tap"); return; }
			var target = clickTarget ?? downTarget;
			foreach (var s in target.GetComponents<Selectable>())
				if (s.isActiveAndEnabled && !s.IsInteractable()) output.WriteLine("click: " + PathOf(target) + " is not interactable");

			var data = Pointer(go, at);
			data.clickCount = 1;
			data.clickTime = Time.unscaledTime;
			data.eligibleForClick = true;
			data.pointerPress = downTarget ?? clickTarget;
			data.rawPointerPress = go;
			Send<IPointerDownHandler>(downTarget, h => h.OnPointerDown(data));
			Send<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
			Send<IPointerClickHandler>(clickTarget, h => h.OnPointerClick(data));
		}

		static void Type(GameObject go, string path, string text, TextWriter output)
		{
			var input = First<InputField>(go);
			if (input == null) { output.WriteLine("type: " + path + " has no InputField"); return; }
			if (!input.IsActive() || !input.IsInteractable() || input.readOnly) { output.WriteLine("type: " + path + " is not editable"); return; }
			Handle(() =>
			{
				input.ActivateInputField();
				input.text = text;
				input.DeactivateInputField();
			});
		}

		/// <summary>One line per active object under the canvas, indented two spaces a level, with the
		/// values of its Text, InputField and Toggle.</summary>
		static void Dump(TextWriter output)
		{
			var canvas = Canvas();
			if (canvas == null) { output.WriteLine("no canvas"); return; }
			var sb = new StringBuilder();
			DumpNode(canvas.transform, 0, sb);
			output.Write(sb.ToString());
			output.Flush();
		}

		static void DumpNode(Transform t, int depth, StringBuilder sb)
		{
			var go = t.gameObject;
			if (!go.activeInHierarchy) return;
			sb.Append(' ', depth * 2).Append(go.name);
			foreach (var text in go.GetComponents<Text>())
				if (text.enabled) sb.Append("  text=").Append(Quote(text.text));
			foreach (var input in go.GetComponents<InputField>())
				sb.Append("  input=").Append(Quote(input.text));
			foreach (var toggle in go.GetComponents<Toggle>())
				sb.Append("  isOn=").Append(toggle.isOn ? "true" : "false");
			sb.Append('\n');
			for (int i = 0; i < t.childCount; i++) DumpNode(t.GetChild(i), depth + 1, sb);
		}

		static string Quote(string s)
		{
			return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
		}
	}
}
