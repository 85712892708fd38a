using System;
using System.Collections;
using System.Reflection;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelriTra.Tests
{
	/// <summary>Drives the Unity stand-in's loop for a test, on a fresh world and data folder.</summary>
	public abstract class Frames : IDisposable
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "welritra-tests", Guid.NewGuid().ToString("N"));

		protected Frames()
		{
			Engine.Reset(DataPath);
			// Loads that a failed test left waiting.
			((IList)typeof(Loading).GetField("_waiters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			((IList)typeof(Loading).GetField("_prolematicWaiters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			typeof(Loading).GetField("_lastLoadedScene", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(Loading).GetField("OnSceneActivated", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Requests that an earlier test's world left in flight.
			ServerConnection.ServerRequests.Clear();
		}

		public virtual void Dispose()
		{
			Engine.Reset();
		}

		/// <summary>Runs frames until the condition holds; fails after the timeout.</summary>
		protected static void RunUntil(Func<bool> condition, double timeoutSeconds = 30)
		{
			var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < deadline, "timed out");
				Engine.RunFrame();
				Thread.Sleep(1);
			}
		}

		protected static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Engine.RunFrame();
		}

		protected static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>A loopback address where nothing listens.</summary>
		protected static string ClosedServer()
		{
			return "http://127.0.0.1:" + FreePort() + "/";
		}
	}
}
