/*
 * Builds the campaign map from the server's map and the player's completed levels, on Start and
 * again whenever the map updates while enabled. Refresh wipes its children and adds a Path
 * container, then a Levels container. It then walks the campaigns in order, placing a pin and its
 * path dots for each, and stops after the first campaign with no completed star or a locked
 * roadblock. When the player has just finished the first star's last level, that final campaign's
 * dots and pin pop in one after another through the AnimatePathPoint coroutine. CloudManager is
 * then configured with a start height taken from the last unlocked campaign, raised to the raid
 * button once raids are unlocked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace WelriTra
{
	public class MapFactory : MonoBehaviour
	{
		[SerializeField]
		private CloudManager _cloudManager;
		[SerializeField]
		private MapPoint _mapPointPrefab;
		[SerializeField]
		private GameObject _pointsPrefab;
        [SerializeField]
        private Transform _raidButtonPos;

		[Space]
		[SerializeField]
		private AudioClip _mapCampaignAudio;
		[SerializeField]
		private AudioClip[] _mapPointAudio;

		private readonly List<MapPoint> _mapPoints = new List<MapPoint>();

		public MapPoint[] MapPoints { get { return _mapPoints.ToArray(); } }

		private Transform _mapRoot;

		private void Refresh()
		{
			// Returns early, leaving the current map in place, when the factory is destroyed
			// (Unity's == treats that as null), when the player is logged out, or when there is no
			// map.
			if(this == null || ServerConnection.IsLoggedIn == false || ServerConnection.Map == null)
			{
				return;
			}
			

			// Each refresh rebuilds the map from scratch, which is why _mapPoints is cleared
			// below.
			this.transform.DestroyAllChildren();

			// Path is parented before Levels so the pins draw over the dots. Both containers
			// stretch across the bottom edge, so campaign and path y values count up from the
			// bottom.
			var pathRoot = new GameObject("Path");
			var pathRect = pathRoot.AddComponent<RectTransform>();
			pathRect.anchorMin = new Vector2(0f, 0f);
			pathRect.anchorMax = new Vector2(1f, 0f);
			var pathTransform = pathRoot.transform;
			pathTransform.SetParent(this.transform, false);

			var levelsRoot = new GameObject("Levels");
			var rootRect = levelsRoot.AddComponent<RectTransform>();
			rootRect.anchorMin = new Vector2(0f, 0f);
			rootRect.anchorMax = new Vector2(1f, 0f);
			_mapRoot = levelsRoot.transform;
			_mapRoot.SetParent(this.transform, false);

			int[] completedLevels = ServerConnection.PlayerInfo.CompletedLevels;

			_mapPoints.Clear();
			foreach(var campaign in ServerConnection.Map.Campaigns)
			{
				if(campaign == null || campaign.IsValid == false)
				{
					Debug.LogError("Map has an invalid campaign");
					continue;
				}


				var mapPoint = Instantiate(_mapPointPrefab);
				_mapPoints.Add(mapPoint);
				var pointTransform = mapPoint.transform;
				pointTransform.name = campaign.ToString();
				pointTransform.SetParent(_mapRoot, false);
				pointTransform.localPosition = campaign.Location;

				// Finds the first star with any level missing from completedLevels; its index
				// equals the number of fully finished stars. E.g. stars A, B, C with A done and B
				// partly done give index 1 and State.OneStar; if no level is missing, the count is
				// Stars.Count.
				var lastStar = campaign.Stars.FirstOrDefault(s => s.Levels.Any(l => System.Array.IndexOf(completedLevels, l.Id) < 0));
				int completedStars = lastStar == null ? campaign.Stars.Count : campaign.Stars.IndexOf(lastStar);


				var thisCampaign = campaign; //C# closure requires the variable is stored, it doesn't store the value of the current iteration like JS.
				int requiredStars = campaign.RequiredStarsCount;
				int unlockedStars = MapUtility.GetCompletedStarsCount();

				bool showPath = completedStars > 0;

				// Any star requirement makes the campaign a roadblock and also gives it the boss
				// pin sprites.
				bool isRoadblocked = campaign.RequiredStarsCount > 0;

				mapPoint.Setup((MapPoint.State)completedStars, campaign.Name, isRoadblocked, () =>
                               {
                                   MainScreen.Instance.ShowCampaignPanel(thisCampaign);
				});
				//roadblock
				if(isRoadblocked && MapUtility.IsCompleted(campaign.Stars.FirstOrDefault()) == false)
				{
					// The roadblock sign appears only while the first star is incomplete. When
					// locked, clicking the pin reports the missing stars, e.g. 12 required with 9
					// earned shows 3.
					bool unlocked = unlockedStars >= requiredStars;

					mapPoint.SetupRoadblock(unlocked, unlockedStars, requiredStars, () => 
					                   {
						PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_youNeedMoreStars", requiredStars - unlockedStars), true, GameEvents.TriggerRoadblockPopupClosed);
					});

					//if roadblock doesn't unlock this campaign
					if((unlocked == false))
					{
						showPath = false;
					}
				}

				// The dots animate only when this campaign ends the walk and the player has just
				// finished the first star's last level; otherwise they appear at once.
				if(showPath == false && campaign.Path != null && campaign.Path.Count > 0 && MapUtility.FinishedLastLevelInFirstStar())
				{
					//Play a cool animation!!
					float count = 0f;
					// Dot n appears at 3 + 0.25·n seconds and animates for 0.5 s, and the pin
					// follows after the last dot. With 4 dots, they start at 3, 3.25, 3.5 and 3.75
					// s, and the pin at 4 s for 0.4 s.
					float delay = 3f;
					float separationDelay = 0.25f;
					float animDuration = 0.5f;
					//Animate path
					foreach(var pathPoint in campaign.Path)
					{
						var pointTrans = GameObject.Instantiate(_pointsPrefab).transform;
						pointTrans.SetParent(pathTransform, false);
						pointTrans.localPosition = pathPoint;
						// Kept hidden until its delay passes, when the coroutine activates it.
						pointTrans.gameObject.SetActive(false);

						AnimationCurve curve = new AnimationCurve(new Keyframe(0, -0.5f), new Keyframe(0.5f, 1f), new Keyframe(1, -0.5f));
						// Random.Range with ints excludes the upper bound, so the length picks any
						// clip in _mapPointAudio. An empty array would throw here.
						StartCoroutine(AnimatePathPoint(pointTrans, delay+count*separationDelay, animDuration, 1f, curve, _mapPointAudio[Random.Range(0, _mapPointAudio.Length)]));


						count += 1f;
					}

					//Animate locked campaign point
					mapPoint.gameObject.SetActive(false);

					AnimationCurve curve2 = new AnimationCurve(new Keyframe(0, -0.5f), new Keyframe(0.5f, 1f), new Keyframe(1, 0f));
					StartCoroutine(AnimatePathPoint(mapPoint.transform, delay+count*separationDelay, 0.4f, 1f, curve2, _mapCampaignAudio));
				}
				else if(campaign.Path != null && campaign.Path.Count > 0)
				{
					foreach(var pathPoint in campaign.Path)
					{
						var pointTrans = GameObject.Instantiate(_pointsPrefab).transform;
						pointTrans.SetParent(pathTransform, false);
						pointTrans.localPosition = pathPoint;
					}
				}

				// Campaigns after the first unreached or locked one are not built at all.
				if(showPath == false)
				{
					break;
				}
			}

			var cloudStartHeight = MapUtility.FindLastUnlockedCampaign().Location.y - 0.3f;

            if(MapUtility.IsRaidUnlocked())
            {
                // While raids are unlocked, the clouds never start below the raid button.
                cloudStartHeight = Mathf.Max(cloudStartHeight, _raidButtonPos.localPosition.y);
            }
            Debug.Log("raid: " + _raidButtonPos.localPosition.y + " highest: " + (MapUtility.FindLastUnlockedCampaign().Location.y - 0.3f));
            _cloudManager.Configure(cloudStartHeight);
		}

		private IEnumerator AnimatePathPoint(Transform point, float delay, float animDuration, float amplitdue, AnimationCurve curve, AudioClip clip = null)
		{
			// Time advances only while no popup is displayed, so the whole sequence waits behind
			// popups.
			float elapsedTime = 0f;
			Vector3 baseScale = point.localScale;
			AnimationCurve posCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1f), new Keyframe(1, 0));
			Vector3 basePos = point.localPosition;
			while(elapsedTime < animDuration+delay)
			{
			    if(PopupDisplayer.Instance.IsDisplayingPopup == false)
                {
                    elapsedTime += Time.deltaTime;
                }
				if(elapsedTime > delay)
				{
					// Activation happens once and plays the clip through this object's
					// AudioSource, which must exist whenever a clip is passed.
					if(point.gameObject.activeInHierarchy == false)
					{
						point.gameObject.SetActive(true);
						if(clip != null)
						{
							GetComponent<AudioSource>().PlayOneShot(clip);
						}
					}
					// A curve value c gives scale base·(1 + c·amplitude), so at amplitude 1 the
					// dot curve goes 0.5x, 2x, 0.5x, and the point rises up to 25 units at
					// mid-animation. After the loop, scale and position return to their base
					// values.
					point.localScale = baseScale * (1+curve.Evaluate((elapsedTime-delay)/animDuration)*amplitdue);
					point.localPosition = basePos + Vector3.up*posCurve.Evaluate((elapsedTime-delay)/animDuration)*amplitdue*25f;
				}
				yield return null;
			}
			point.localScale = baseScale;
			point.localPosition = basePos;
		}

		private void OnEnable()
		{
			ServerConnection.MapUpdated += Refresh;

            // Player data is refetched unless it was created within the last 5 seconds. Missing
            // data gives -1 and a future creation time gives a negative value, and both refetch.
            double timeAfterLevelPlay = ServerConnection.PlayerInfo == null? -1 : (System.DateTime.UtcNow - ServerConnection.PlayerInfo.CreationTime).TotalSeconds;

            if(timeAfterLevelPlay < 0 || timeAfterLevelPlay > 5)
            {
            	ServerConnection.RefreshPlayerInfo();
            	ServerConnection.RefreshPlayerCollection();
            }
		}

		private void OnDisable()
		{
			ServerConnection.MapUpdated -= Refresh;
		}

		private void Start()
		{
			Refresh();
		}
	}
}
