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
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--port" && i + 1 < args.Length)
					port = int.Parse(args[++i]);
				else
				{
					Console.Error.WriteLine("usage: GameServer [--port P]");
					return 2;
				}
			}
			using (var server = Server.Start(port))
			{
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
