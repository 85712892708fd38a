// Stand-in for the game's API server (not the real server): see Server.cs.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = Server.DefaultPort;
			string redirect = null;
			double clientVersion = 0;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else if (args[i] == "--redirect" && i + 1 < args.Length)
					redirect = args[++i].EndsWith("/") ? args[i] : args[i] + "/";
				else if (args[i] == "--client-version" && i + 1 < args.Length)
					clientVersion = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port P] [--redirect URL] [--client-version N]");
					return 2;
				}
			}
			using (var server = Server.Start(port))
			{
				server.Api.RedirectTo = redirect;
				server.Api.MinClientVersion = clientVersion;
				Console.WriteLine("Game server stand-in listening on " + server.Url);
				var stop = new ManualResetEventSlim();
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
				stop.Wait();
			}
			return 0;
		}
	}
}
