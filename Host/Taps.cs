// The player's finger, a plain stand-in for the touch screen and the device's keys: each line of the
// standard input is a tap on the object of that name (or path, "Parent/Child", or "Name#N/Child" for
// the Nth object of that name), sent as the event system sends a click once the object is on screen;
// "Field=text" types the text into that input field, as the on-screen keyboard does; "back" presses
// the device's back key; "pause" and "resume" leave the game and come back to it; "wait N" waits N
// frames.
using System;
using System.Collections.Concurrent;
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
			}
			int equals = _tap.IndexOf('=');
			var target = Find(equals < 0 ? _tap : _tap.Substring(0, equals));
			var field = target == null || equals < 0 ? null : target.GetComponent<InputField>();
			if (field != null)
			{
				Debug.Log("[Host] Type: " + _tap.Substring(0, equals));
				field.text = _tap.Substring(equals + 1);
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
