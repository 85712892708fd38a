// The player's finger, a plain stand-in for the touch screen: each line of the standard input is a
// tap on the object of that name (or path, "Parent/Child"), sent as the event system sends a click
// once the object is on screen, or "wait N" for N frames.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;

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
				_tap = line;
				_frames = 0;
			}
			var target = GameObject.Find(_tap);
			if (target != null && EventSystem.current != null)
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
	}
}
