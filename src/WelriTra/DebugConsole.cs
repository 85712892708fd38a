/*
 * Shows recent log entries in an on-screen list and can send the log by email. On show, the
 * container is cleared and the most recent LogHandler entries are instantiated newest first from a
 * prefab. Each entry is labelled and coloured by type, cut at 600 characters, and given
 * alternating background stripes. On hide, the entries are destroyed. SendLog builds a report with
 * the user name, device details and recent entries, then truncates and URL-encodes it and opens a
 * mailto link through the platform.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Text;
using UnityEngine.EventSystems;

namespace WelriTra
{
	public class DebugConsole : MonoBehaviour, IShowEvent, IHideEvent, IDisplayEvent
	{
		[SerializeField]
		private RectTransform _container;
		[SerializeField]
		private RectTransform _console;

		[SerializeField]
		private RectTransform _entryPrefab;

		[SerializeField]
		private Color _errorColor = Color.red;

		[SerializeField]
		private Color _warningColor = Color.yellow;

		[SerializeField]
		private Color _diagnosticsColor = new Color(0, 0.5019608f, 0);

		private void Awake()
		{    
		}

		public void SetEnableConsole(bool enable)
		{
			_console.gameObject.SetActive(enable);
		}

		void IShowEvent.Show()
		{
			ClearConsole();
			bool odd = true;
			// Keeps only the last 100 entries and reverses them so the newest comes first.
			// Example: with 250 entries it skips 150; with 40 it skips none.
			LogHandler.LogEntries.Skip(Mathf.Max(0, LogHandler.LogEntries.Count - 100)).Reverse().ForEach(x =>
			{
				var entry = Instantiate(_entryPrefab);
				entry.SetParent(_container, false);

				string finalText = null;
				Color? entryColor = null;

				// Checks run in order: Exception, then Error or Assert, then Warning, then the
				// scene-load diagnostics type. Anything else gets plain text and no colour.
				if (x.LogType == LogType.Exception)
				{
					finalText = "[<color=red>Exception</color>] " + x.Text;
					entryColor = _errorColor;
				}
				else if (x.LogType == LogType.Error || x.LogType == LogType.Assert)
				{
					finalText = "[<color=red>Error</color>] " + x.Text;
					entryColor = _errorColor;
				}
				else if (x.LogType == LogType.Warning)
				{
					finalText = "[Warning] " + x.Text;
					entryColor = _warningColor;
				}
				else if (x.CustomLogType == LogHandler.CustomLogType.SceneLoadTime)
				{
					finalText = "[<color=green>Diagnostics</color>] " + x.Text;
					entryColor = _diagnosticsColor;
				}
				else
				{
					finalText = x.Text;
				}

				// Long entries are cut to 600 characters and marked with "[...]".
				if (finalText.Length > 600)
				{
					finalText = finalText.Substring(0, 600) + "[...]";
				}

				entry.GetComponentInChildren<Text>().text = finalText;

				// Expects the prefab to have a first child. The indicator and background children
				// are optional and skipped when absent.
				var logTypeIndicator = entry.GetChild(0).Find("Logtype indicator");
				if (logTypeIndicator != null)
				{
					if (entryColor.HasValue)
					{
						logTypeIndicator.gameObject.SetActive(true);
						logTypeIndicator.GetComponent<Image>().color = entryColor.Value;
					}
					else
					{
						logTypeIndicator.gameObject.SetActive(false);
					}
				}

				var background = entry.GetChild(0).Find("Background");
				if (background != null)
				{
					background.gameObject.SetActive(odd);
				}

				// Alternates rows, so the first (newest) entry and every second one after it get a
				// background.
				odd = !odd;
			});
		}

		void IHideEvent.Hide()
		{
			ClearConsole();
		}

		private void ClearConsole()
		{
			_container.DestroyAllChildren(false);
		}

		private void AddEntry()
		{
		}

		public void SendLog()
		{
			var builder = new StringBuilder(string.Empty);
			builder.Append("User: ");
			builder.AppendLine(ServerConnection.EmailOrUsername);
			builder.AppendLine("\nThank you for your help!");
			builder.AppendLine("Please describe what append here:");
			builder.AppendLine("\n");
			builder.AppendLine("\n");
			builder.Append("Device information: ");
			builder.Append(SystemInfo.deviceModel + " – "
				+ SystemInfo.processorType + " – "
				+ SystemInfo.operatingSystem + " – "
				+ SystemInfo.systemMemorySize + " – "
				+ SystemInfo.graphicsDeviceName + " ; "
				+ SystemInfo.graphicsDeviceID + " ; "
				+ SystemInfo.graphicsDeviceVersion + " ; "
				+ SystemInfo.graphicsMemorySize);

			// Uses the last 1000 entries, oldest first. Only Exception and Error entries get their
			// type name prefixed, directly before the text with no separator.
			LogHandler.LogEntries.Skip(Mathf.Max(0, LogHandler.LogEntries.Count - 1000)).ForEach(x =>
			{
				builder.AppendLine(string.Empty);

				if (x.LogType == LogType.Exception || x.LogType == LogType.Error)
				{
					builder.Append(x.LogType);
				}

				builder.Append(x.Text);
				builder.Append("\n");
			});
			
			var str = builder.ToString();

			// The cap applies to the unescaped text. Escaping afterwards makes it longer, e.g.
			// each space becomes %20.
			const int limit = 32566;
			if (str.Length > limit)
			{
				str = str.Substring(0, limit) + "[truncated]";
			}
			
			// Escaping keeps spaces, newlines and symbols intact inside the body parameter of the
			// mailto link.
			str = Uri.EscapeDataString(str);
			
			Application.OpenURL("mailto:support@gamestudio.example?subject=Log_report_Spells_of_Genesis&body=" + str);
		}
	}
}
