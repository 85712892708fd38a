// Stand-in for the Unity engine (UnityEngine.dll): Debug, its logger and log handler. Messages go to
// the console and to Application.logMessageReceived, as in a Unity player.
using System;
using System.Diagnostics;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public interface ILogHandler
	{
		void LogFormat(LogType logType, Object context, string format, params object[] args);
		void LogException(Exception exception, Object context);
	}

	public interface ILogger : ILogHandler
	{
		ILogHandler logHandler { get; set; }
		bool logEnabled { get; set; }
	}

	public class Logger : ILogger
	{
		public Logger(ILogHandler logHandler)
		{
			this.logHandler = logHandler;
			logEnabled = true;
		}

		public ILogHandler logHandler { get; set; }
		public bool logEnabled { get; set; }

		/// <summary>
		/// Only logEnabled gates messages here; Unity's Logger also has a filterLogType and drops
		/// messages of a type below it.
		/// </summary>
		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			if (logEnabled)
				logHandler.LogFormat(logType, context, format, args);
		}

		public void LogException(Exception exception, Object context)
		{
			if (logEnabled)
				logHandler.LogException(exception, context);
		}
	}

	internal sealed class DebugLogHandler : ILogHandler
	{
		static readonly object s_Lock = new object();

		public void LogFormat(LogType logType, Object context, string format, params object[] args)
		{
			string message = args == null || args.Length == 0 ? format : string.Format(format, args);
			string stack = logType == LogType.Error || logType == LogType.Assert ? new StackTrace(3, true).ToString() : string.Empty;
			Write(logType, message, stack);
		}

		public void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? string.Empty);
		}

		static void Write(LogType type, string message, string stack)
		{
			lock (s_Lock)
			{
				string prefix = type == LogType.Log ? string.Empty : "[" + type + "] ";
				Console.WriteLine(prefix + message);
				if (type == LogType.Exception)
					Console.WriteLine(stack);
			}
			Application.RaiseLogMessage(message, stack, type);
		}
	}

	public static class Debug
	{
		public static ILogger unityLogger { get; } = new Logger(new DebugLogHandler());

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		public static void Log(object message) { unityLogger.LogFormat(LogType.Log, null, "{0}", Str(message)); }
		public static void Log(object message, Object context) { unityLogger.LogFormat(LogType.Log, context, "{0}", Str(message)); }
		public static void LogWarning(object message) { unityLogger.LogFormat(LogType.Warning, null, "{0}", Str(message)); }
		public static void LogWarning(object message, Object context) { unityLogger.LogFormat(LogType.Warning, context, "{0}", Str(message)); }
		public static void LogError(object message) { unityLogger.LogFormat(LogType.Error, null, "{0}", Str(message)); }
		public static void LogError(object message, Object context) { unityLogger.LogFormat(LogType.Error, context, "{0}", Str(message)); }
		public static void LogException(Exception exception) { unityLogger.LogException(exception, null); }
		public static void LogException(Exception exception, Object context) { unityLogger.LogException(exception, context); }
		public static void LogFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Log, null, format, args); }
		public static void LogWarningFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, null, format, args); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { unityLogger.LogFormat(LogType.Warning, context, format, args); }
		public static void LogErrorFormat(string format, params object[] args) { unityLogger.LogFormat(LogType.Error, null, format, args); }

		public static void Assert(bool condition)
		{
			if (!condition)
				unityLogger.LogFormat(LogType.Assert, null, "{0}", "Assertion failed");
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
				unityLogger.LogFormat(LogType.Assert, null, "{0}", Str(message));
		}

		/// <summary>
		/// Draws nothing here; in the Unity Editor the line appears in the Scene view for the given
		/// duration.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
	}
}
