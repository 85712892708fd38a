// The start: plays Unity's part for the game. Unity can't be had here, so this program registers the
// scenes (Scenes.cs), points the game at its API server, loads "Start" and runs the player loop of the
// Unity stand-in (stubs/UnityEngine) frame by frame, in real time, while the game logs to the console.
// The player's taps come from the standard input (Taps.cs).
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using WelriTra;

namespace Host
{
	public static class Program
	{
		/// <summary>Where the game server stand-in (stubs/GameServer) listens by default.</summary>
		public const string DefaultServer = "http://127.0.0.1:5180/";

		public static int Main(string[] args)
		{
			string server = DefaultServer;
			int frames = 1200;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--server" && i + 1 < args.Length)
					server = args[++i];
				else if (args[i] == "--frames" && i + 1 < args.Length)
					frames = int.Parse(args[++i]);
				else
				{
					Console.Error.WriteLine("usage: Host [--server URL] [--frames N]");
					return 2;
				}
			}

			Start(server);
			var taps = new Taps();
			var clock = Stopwatch.StartNew();
			for (int frame = 1; frame <= frames && !Engine.QuitRequested; frame++)
			{
				taps.Next();
				Engine.RunFrame();
				long wait = (long)(frame * Engine.FrameStep * 1000) - clock.ElapsedMilliseconds;
				if (wait > 0)
					Thread.Sleep((int)wait);
			}
			if (!Engine.QuitRequested)
				Application.Quit();
			return 0;
		}

		/// <summary>Points the game at the server, registers the scenes and loads "Start", as the player does when launched.</summary>
		public static void Start(string server)
		{
			if (!server.EndsWith("/"))
				server += "/";
			ServerConnection.ApiPath = server;
			WelriTra.Data.CardImageFetcher._imagesUrl = server + "images/";
			Scenes.Register();
			SceneManager.sceneLoaded += (scene, mode) => UnityEngine.Debug.Log("[Host] Scene loaded: " + scene.name);
			SceneManager.LoadScene("Start");
		}
	}
}
