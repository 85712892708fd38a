/*
 * Keeps an in-memory list of log entries next to Unity's console output. Setup runs at load, saves
 * the current Unity log handler and subscribes HandleLog to Application.logMessageReceived, so
 * each message Unity reports is stored with its stack trace; asserts and exceptions also open an
 * info popup. LogCustom writes through the saved handler and records an entry tagged with a
 * CustomLogType, calling Setup first if needed. LogEntries gives callers read-only access to the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace WelriTra {
	// Handler for the logging system
	public class LogHandler {

		private static ILogHandler _unityConsole;
		private static List<LogEntry> _logEntries = null;
		/// <summary>
		/// A read-only wrapper over _logEntries, so it shows entries added later; it is null until
		/// Setup runs.
		/// </summary>
		public static ReadOnlyCollection<LogEntry> LogEntries { get; private set; }
		private static LogHandler _instance;

		public class LogEntry {

			public LogEntry(LogType logType, string text, CustomLogType customLogType = CustomLogType.None) {
				this.LogType = logType;
				this.Text = text;
				this.CustomLogType = customLogType;
			}

			public LogType LogType { get; private set; }
			public CustomLogType CustomLogType { get; private set; }
			public string Text { get; private set; }
		}

		public enum CustomLogType {
			None,
			SceneLoadTime
		};

		[RuntimeInitializeOnLoadMethod]
		public static void Setup() {
			// We do nothing if Setup() was already called.
			if (_unityConsole != null) { return; }
			
			// Setting this field first is what marks Setup as done for the early-return check
			// above and for LogCustom's call.
			_unityConsole = Debug.unityLogger.logHandler;
			_logEntries = new List<LogEntry>();
			LogEntries = _logEntries.AsReadOnly();
			_instance = new LogHandler();
			Application.logMessageReceived += _instance.HandleLog;
		}

		private void HandleLog(string logString, string stackTrace, LogType type) {
			// The message and stack trace are stored as one text joined by a newline; the entry's
			// custom type is None.
			_logEntries.Add(new LogEntry(type, logString + "\n" + stackTrace));
			if (type == LogType.Assert || type == LogType.Exception) {
				// The stack trace goes in a smaller rich-text size tag under the message.
				PopupMessageManager.NewInfoPopup(logString + "\n<size=40>" + stackTrace +  "</size>", true);
			}
		}

		public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) {
			_unityConsole.LogFormat(logType, context, format, args);

			_logEntries.Add(new LogEntry(logType, string.Format(format, args)));
		}

		public void LogException(Exception exception, UnityEngine.Object context) {
			_unityConsole.LogException(exception, context);

			_logEntries.Add(new LogEntry(LogType.Exception, exception.ToString()));
		}

		public static void LogCustom(string message, CustomLogType customLogType, UnityEngine.Object context = null) {
			// In the case where we need to do static calls a bit early, we initialize the class.
			if (_instance == null) { Setup(); }

			_unityConsole.LogFormat(LogType.Log, context, message);

			_logEntries.Add(new LogEntry(LogType.Log, message, customLogType));
		}
	}
}
