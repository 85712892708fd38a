// The player's finger, a plain stand-in for the touch screen and the device's keys: each line of the
// standard input is a tap on the object of that name (or path, "Parent/Child", or "Name#N/Child" for
// the Nth object of that name), sent as the event system sends a click once the object is on screen;
// "Field=text" types the text into that input field, as the on-screen keyboard does, leaves a slider
// at that value, as a drag does, or picks the dropdown's option of that text; "back" presses the
// device's back key; "pause" and "resume" leave the game and come back to it; "wait N" waits N frames.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
	public sealed class Taps
	{
		/// <summary>A tap waits this many frames at most for its object.</summary>
		const int Patience = 600;

		readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
		string _tap;
		int _frames;
		/// <summary>The tap's object, when it was on screen before the last frame.</summary>
		GameObject _shown;

		public Taps()
		{
			if (Console.IsInputRedirected)
				new Thread(() =>
				{
					string line;
					while ((line = Console.ReadLine()) != null)
						_lines.Enqueue(line.Trim());
				}) { IsBackground = true }.Start();
		}

		/// <summary>Before a frame: goes on with the waiting tap, or takes the next line.</summary>
		public void Next()
		{
			if (_tap == null)
			{
				if (_frames > 0)
				{
					_frames--;
					return;
				}
				string line;
				if (!_lines.TryDequeue(out line) || line.Length == 0)
					return;
				if (line.StartsWith("wait ") && int.TryParse(line.Substring(5), out _frames))
					return;
				if (line == "back")
				{
					Debug.Log("[Host] Back key");
					Engine.PressKey(KeyCode.Escape);
					return;
				}
				if (line == "pause" || line == "resume")
				{
					Debug.Log("[Host] " + line);
					Engine.SetApplicationPaused(line == "pause");
					return;
				}
				_tap = line;
				_frames = 0;
				_shown = null;
			}
			int equals = _tap.IndexOf('=');
			var target = Find(equals < 0 ? _tap : _tap.Substring(0, equals));
			// A finger reaches what was already on screen a frame ago, its components started.
			var shown = _shown;
			_shown = target != null && OnScreen(target.transform) ? target : null;
			if (_shown == null || _shown != shown)
				target = null;
			if (target != null && equals >= 0 && Set(target, _tap.Substring(0, equals), _tap.Substring(equals + 1)))
			{
				_tap = null;
			}
			else if (target != null && equals < 0 && EventSystem.current != null)
			{
				Debug.Log("[Host] Tap: " + _tap);
				ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
				_tap = null;
			}
			else if (++_frames > Patience)
			{
				Debug.LogWarning("[Host] Nothing to tap: " + _tap);
				_tap = null;
				_frames = 0;
			}
		}

		/// <summary>Types into the input field, leaves the slider at the value or picks the dropdown's option of that text.</summary>
		static bool Set(GameObject target, string name, string value)
		{
			var field = target.GetComponent<InputField>();
			var slider = target.GetComponent<Slider>();
			var dropdown = target.GetComponent<Dropdown>();
			int option = dropdown == null ? -1 : dropdown.options.FindIndex(o => o.text == value);
			float number;
			if (field != null)
				field.text = value;
			else if (slider != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				slider.value = number;
			else if (option >= 0)
				dropdown.value = option;
			else
				return false;
			Debug.Log("[Host] " + (field != null ? "Type" : slider != null ? "Drag" : "Pick") + ": " + name);
			return true;
		}

		/// <summary>
		/// Whether a finger reaches the object: no UI object on its way up lies outside its parent, as
		/// Main's pages slid away do; what lies in a scroll view's content is reached by scrolling there.
		/// </summary>
		static bool OnScreen(Transform target)
		{
			bool off = false;
			for (var t = target; t.parent != null; t = t.parent)
			{
				var scroll = t.parent.GetComponentInParent<ScrollRect>();
				var rect = t as RectTransform;
				var parent = t.parent as RectTransform;
				if (scroll != null && scroll.content == t)
					off = false;
				else if (rect != null && parent != null)
				{
					Vector2 min = (Vector2)rect.localPosition + rect.rect.min, max = (Vector2)rect.localPosition + rect.rect.max;
					off |= min.x > parent.rect.xMax || max.x < parent.rect.xMin || min.y > parent.rect.yMax || max.y < parent.rect.yMin;
				}
			}
			return !off;
		}

		/// <summary>The object on screen at that path; "Name#N" is the Nth object of that name.</summary>
		static GameObject Find(string path)
		{
			int hash = path.IndexOf('#');
			int slash = hash < 0 ? -1 : path.IndexOf('/', hash);
			int n;
			if (hash < 0 || !int.TryParse(path.Substring(hash + 1, (slash < 0 ? path.Length : slash) - hash - 1), out n))
				return GameObject.Find(path);
			string name = path.Substring(0, hash);
			var nth = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).Skip(n - 1).FirstOrDefault();
			var target = nth == null || slash < 0 ? nth : nth.Find(path.Substring(slash + 1));
			return target == null || !target.gameObject.activeInHierarchy ? null : target.gameObject;
		}
	}
}
