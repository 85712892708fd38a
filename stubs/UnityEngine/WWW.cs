// Stand-in for the Unity engine (UnityEngine.dll): WWW and WWWForm, doing real HTTP (GET, and POST of a
// urlencoded form) and reading file:// addresses. Failures read as Unity's (curl) error strings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		internal IEnumerable<KeyValuePair<string, string>> Fields { get { return m_Fields; } }

		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(kv => Uri.EscapeDataString(kv.Key) + "=" + Uri.EscapeDataString(kv.Value)))); }
		}
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		readonly Task m_Task;
		readonly int m_Frame = Time.frameCount;
		byte[] m_Bytes;
		string m_Error;
		Dictionary<string, string> m_Headers = new Dictionary<string, string>();

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			m_Task = Run(url, form);
		}

		public string url { get; private set; }
		// As in Unity, an answer is seen from the frame after the request was made, never at once.
		public bool isDone { get { return Time.frameCount != m_Frame && m_Task.IsCompleted; } }
		/// <summary>
		/// Jumps from 0 straight to 1 on completion, whereas Unity's WWW reports the fraction
		/// downloaded so far.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { return isDone ? m_Error : null; } }
		public byte[] bytes { get { return isDone && m_Bytes != null ? m_Bytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Dictionary<string, string> responseHeaders { get { return isDone ? m_Headers : new Dictionary<string, string>(); } }

		public Texture2D texture { get { return MakeTexture(); } }
		/// <summary>
		/// Returns the same texture as texture, whereas Unity gives one whose pixels can't be read
		/// back.
		/// </summary>
		public Texture2D textureNonReadable { get { return MakeTexture(); } }

		Texture2D MakeTexture()
		{
			var tex = new Texture2D(2, 2);
			tex.LoadImage(bytes);
			return tex;
		}

		async Task Run(string address, WWWForm form)
		{
			try
			{
				var uri = new Uri(address);
				if (!uri.IsFile && !Engine.NetworkReachable)
				{
					m_Error = "Couldn't resolve host '" + uri.Host + "'";
					return;
				}
				if (uri.IsFile)
				{
					if (File.Exists(uri.LocalPath))
						m_Bytes = File.ReadAllBytes(uri.LocalPath);
					else
						m_Error = "Couldn't open file " + uri.LocalPath;
					return;
				}
				HttpResponseMessage response = form == null
					? await s_Client.GetAsync(uri).ConfigureAwait(false)
					: await s_Client.PostAsync(uri, new FormUrlEncodedContent(form.Fields)).ConfigureAwait(false);
				m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				var headers = new Dictionary<string, string>();
				headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
				foreach (var h in response.Headers.Concat(response.Content.Headers))
					headers[h.Key] = string.Join(", ", h.Value);
				m_Headers = headers;
				if ((int)response.StatusCode >= 400)
					m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (UriFormatException)
			{
				m_Error = "<url> malformed";
			}
			catch (HttpRequestException e)
			{
				m_Error = Describe(e, address);
			}
			catch (TaskCanceledException)
			{
				m_Error = "Timeout was reached";
			}
		}

		static string Describe(HttpRequestException e, string address)
		{
			var uri = new Uri(address);
			var socket = e.InnerException as SocketException;
			if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData))
				return "Couldn't resolve host '" + uri.Host + "'";
			if (socket != null && socket.SocketErrorCode == SocketError.ConnectionRefused)
				return "Failed to connect to " + uri.Host + " port " + uri.Port + ": Connection refused";
			return e.Message;
		}

		/// <summary>
		/// Does nothing here, whereas Unity's Dispose aborts a request still in progress.
		/// </summary>
		public void Dispose() { }
	}
}
