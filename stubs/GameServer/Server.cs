// Stand-in for the game's API server, which can't be had here. It is not the real server: it listens
// on 127.0.0.1 only, answers the methods the client sends (a form POST to <address><method>) from the
// small data set in Data/ and the accounts it keeps in memory, and computes each answer from the
// request (Api.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
	public sealed class Server : IDisposable
	{
		public const int DefaultPort = 5180;

		readonly HttpListener _listener = new HttpListener();
		readonly Api _api = new Api();
		readonly object _lock = new object();

		Server() { }

		/// <summary>The address the client is pointed at, ending with "/".</summary>
		public string Url { get; private set; }

		/// <summary>The server's state, for tests to look at and arrange.</summary>
		public Api Api { get { return _api; } }

		public static Server Start(int port)
		{
			var server = new Server { Url = "http://127.0.0.1:" + port + "/" };
			server._listener.Prefixes.Add(server.Url);
			server._listener.Start();
			Task.Run(server.Listen);
			return server;
		}

		async Task Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await _listener.GetContextAsync().ConfigureAwait(false);
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			string method = context.Request.Url.AbsolutePath.Trim('/');
			if (method.StartsWith("images/"))
			{
				ServeImage(context, method.Substring(7));
				return;
			}
			var form = ReadForm(context.Request);
			System.Text.Json.Nodes.JsonObject answer;
			lock (_lock)
			{
				try
				{
					answer = _api.Handle(method, form);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
					answer = Api.Error("Server error: " + e.Message);
				}
			}
			Console.WriteLine(method + " -> " + (answer.ContainsKey("error") ? (string)answer["error"] : "ok"));
			byte[] body = Encoding.UTF8.GetBytes(answer.ToJsonString());
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		/// <summary>
		/// The card images (card_&lt;card's image id&gt;_&lt;size&gt;.jpg): a blank placeholder for every card
		/// of the data set, 404 for any other name.
		/// </summary>
		void ServeImage(HttpListenerContext context, string name)
		{
			byte[] body = _api.HasCardImage(name) ? File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "card.png")) : null;
			Console.WriteLine("images/" + name + " -> " + (body != null ? "ok" : "not found"));
			context.Response.StatusCode = body != null ? 200 : 404;
			context.Response.ContentType = "image/png";
			if (body != null)
				context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		static Dictionary<string, string> ReadForm(HttpListenerRequest request)
		{
			var form = new Dictionary<string, string>();
			string text;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				text = reader.ReadToEnd();
			foreach (var pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
				string value = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
				form[key] = value;
			}
			foreach (string key in request.QueryString.AllKeys)
				if (key != null && !form.ContainsKey(key))
					form[key] = request.QueryString[key];
			return form;
		}

		public void Dispose()
		{
			_listener.Stop();
			_listener.Close();
		}
	}
}
