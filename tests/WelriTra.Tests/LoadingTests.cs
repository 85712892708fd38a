using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace WelriTra.Tests
{
	public class LoadingTests : Frames
	{
		[Fact]
		public void MainIsActivatedOnlyOnceEveryWaiterCompleted()
		{
			ServerConnection.ApiPath = ClosedServer();
			GameObject mainRoot = null;
			Engine.RegisterScene("Loading", () => new GameObject("Loading").AddComponent<Loading>());
			Engine.RegisterScene("Main", () =>
			{
				mainRoot = new GameObject("Main root");
				new GameObject("Scene activation").AddComponent<SceneActivation>().roots = new[] { mainRoot };
			});
			string activated = null;
			System.Action<string> onActivated = name => activated = name;
			Loading.OnSceneActivated += onActivated;
			try
			{
				var waiter = new Loading.Waiter("Test waiter");
				Loading.LoadScene("Main");

				// Main is loaded hidden, and stays hidden while the test's waiter is pending, after the
				// login and game constants requests it started have failed and completed theirs.
				RunUntil(() => Loading.CurrentScene == "Main" && ServerConnection.ServerRequests.Count == 0);
				Run(10);
				Assert.False(mainRoot.activeSelf);
				Assert.Null(activated);

				waiter.Complete();
				Run(1);

				Assert.True(mainRoot.activeSelf);
				Assert.Equal("Main", activated);
				Assert.False(SceneManager.GetSceneByName("Loading").isLoaded);
			}
			finally
			{
				Loading.OnSceneActivated -= onActivated;
			}
		}
	}
}
