/*
 * Keeps the first object of each of two kinds, chosen by Other, alive across scene loads and
 * destroys later duplicates; objects flagged DestroyIfPlayingGame remove themselves once
 * Game.Instance exists.
 */
using UnityEngine;

namespace WelriTra
{
	public class DontDestroyOnLoad : MonoBehaviour
	{
		public bool DestroyIfPlayingGame;
		public bool Other;

		public static DontDestroyOnLoad Instance{ get; private set; }

		void Start()
		{
			if( !Other && Instance == null || Other && _otherInstance == null )
			{
				if (Other)
				{
					_otherInstance = this;
				}
				else
				{
					Instance = this;
				}
				
				DontDestroyOnLoad(gameObject);
			}
			else
			{
				Destroy( gameObject );
			}
		}

		private void Update()
		{
			if( DestroyIfPlayingGame && Game.Instance != null )
			{
				Destroy( gameObject );
			}
		}

		static private DontDestroyOnLoad _otherInstance;
	}
}
