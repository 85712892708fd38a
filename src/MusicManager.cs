/*
 * Keeps one music player that survives scene loads and picks a clip by scene name. It fades
 * between clips by lowering and raising a mixer parameter each frame. Volume and mute settings are
 * stored in PlayerPrefs. The static properties write there and then push the value to the mixer
 * through the singleton, so Awake must have run before they are set. Volumes are linear values
 * from 0 to 1, converted to decibels before they reach the mixer. When a fade-out ends and a
 * different clip is pending, the clip is swapped and started, and a fade-in runs up to the stored
 * music volume.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour 
{
	//Singleton
	public static MusicManager Instance {get;set;}		

	//Audio Source
	static AudioSource _source;

	//Editor Variables
	[SerializeField]
	AudioClip _loadingScreenMusic, _menuMusic, _inGameMusic;
	[SerializeField]
	AudioMixer _audioMixer;

	//Private Variables
	AudioClip _nextClip;
	/// <summary>
	/// MusicFadeUpdate reads both flags every frame. The fade-out runs after the fade-in, so if
	/// both are set the volume goes up and then down in the same frame.
	/// </summary>
	bool _fadeIn, _fadeOut;
	/// <summary>
	/// Linear volume units per second; e.g. a fade from 1 to 0 takes two seconds.
	/// </summary>
	float _musicFadeSpeed = 0.5f;

	#region Volume Control

	public static float SoundFXVolume
	{
		get { return PlayerPrefs.GetFloat("SoundFXVolume", 1);}
		set { PlayerPrefs.SetFloat("SoundFXVolume", value); 
			// While muted, only the stored value changes, so unmuting later applies the new
			// volume.
			if(!MusicManager.SoundFXMute)
				{
					MusicManager.Instance.SetVolume("SoundFXVolume", value);
				}
		}
	}

	public static float MusicVolume
	{
		get {return PlayerPrefs.GetFloat("MusicVolume", 1); }
		set {PlayerPrefs.SetFloat("MusicVolume", value);
			if(!MusicManager.MusicMute)
				{
		    		MusicManager.Instance.SetVolume("MusicVolume", value);
				}
		}
	}

	public static bool SoundFXMute
	{
		get
		{
			// Stored as a float flag: 1 means muted, and any other value means not muted.
			if(PlayerPrefs.GetFloat("SoundFXMute", 0) == 1)
			{
				return true;
			}
			else 
			{
				return false;
			}
		}
		set
		{
			if(value)
			{
				PlayerPrefs.SetFloat("SoundFXMute", 1);
				MusicManager.Instance.SetVolume("SoundFXVolume", 0);
			}
			else
			{
				PlayerPrefs.SetFloat("SoundFXMute", 0);
				// Unmuting restores the stored volume, falling back to 0 here (not the getter's
				// default of 1) if nothing was saved.
				MusicManager.Instance.SetVolume("SoundFXVolume", PlayerPrefs.GetFloat("SoundFXVolume", 0));
			}
		}
	}

	public static bool MusicMute
	{
		get
		{
			if(PlayerPrefs.GetFloat("MusicMute", 0) == 1)
			{
				return true;
			}
			else 
			{
				return false;
			}
		}
		set
		{
			if(value)
			{
				// Muting pauses the source as well as zeroing the mixer, so playback resumes from
				// the same point.
				_source.Pause();
				PlayerPrefs.SetFloat("MusicMute", 1);
				MusicManager.Instance.SetVolume("MusicVolume", 0);
			}
			else
			{
				_source.UnPause();
				PlayerPrefs.SetFloat("MusicMute", 0);
				MusicManager.Instance.SetVolume("MusicVolume", PlayerPrefs.GetFloat("MusicVolume", 0));
			}
		}
	}

	#endregion

	#region Unity Methods

	void Awake()
	{
		//Singleton Setup
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			// A duplicate from a reloaded scene removes itself before subscribing, so only the
			// first instance handles sceneLoaded.
			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);

		//Get audio source
		_source = GetComponent<AudioSource>();
		SceneManager.sceneLoaded += OnSceneLoaded;
	}
		
	void Start()
	{
		//Update mixer values
		MusicVolume = MusicVolume;
		SoundFXVolume = SoundFXVolume;

		//Update mute values
		MusicMute = MusicMute;
		SoundFXMute = SoundFXMute;
	}

	void Update()
	{
		MusicFadeUpdate();
	}
	#endregion

	#region Volume methods
	float VolumeToDB(float volume)
	{
		if(volume > 0)
		{
			// e.g. 0.5 gives 20·log10(0.5) ≈ -6.02 dB, and 1 gives 0 dB.
			return 20f * Mathf.Log10(volume);
		}
		else
		{
			// Zero or negative input maps to -80 dB, which DBToVolume turns back into 0.0001
			// rather than 0.
			return -80;
		}
	}

	float DBToVolume(float dB)
	{
		return Mathf.Pow(10, (dB / 20f));
	}

	void SetVolume(string mixerParam, float value)
	{
		MusicManager.Instance._audioMixer.SetFloat(mixerParam, MusicManager.Instance.VolumeToDB(value));
	}

	float GetVolume(string mixerParam)
	{
		float value;
		bool result = MusicManager.Instance._audioMixer.GetFloat(mixerParam, out value);

		if (result)
		{
			return DBToVolume(value);
		}
		else
		{
			// If the mixer has no exposed parameter with this name, the fade treats the current
			// volume as 0.
			return 0f;
		}
	}
	#endregion

	#region Scene methods
	void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Scene names not listed here leave the fade state unchanged.
		switch(scene.name)
		{
			case "Start":
			case "Login":
			FadeInMusic(_loadingScreenMusic);
			break;
			case "Main":
			FadeInMusic(_menuMusic);
			break;
			case "Play":
			FadeInMusic(_inGameMusic);
			break;
		}
		// Starts the source if nothing is playing, e.g. on the first scene load.
		if(!_source.isPlaying)
		{
			_source.Play();
		}
	}

	/// <summary>
	/// With a new clip, the current music fades out and then switches; with the clip already
	/// playing, it fades back in. With null, the already pending clip fades in.
	/// </summary>
	public void FadeInMusic(AudioClip newClip = null)
	{
		if(newClip != null)
		{
			_nextClip = newClip;
			_fadeOut = newClip != _source.clip;
			_fadeIn = !_fadeOut;
		}
		else if(_nextClip != null)
		{
			_fadeOut = false;
			_fadeIn = true;
		}
		else
		{
			Debug.LogWarning("No clip to fade in!");
		}
	}

	public void FadeOutMusic()
	{
		_fadeOut = true;
		_fadeIn = false;
	}

	void MusicFadeUpdate()
	{
		if (_fadeIn && !MusicMute)
		{
			// Reads the current mixer level back as a linear value and adds speed times deltaTime;
			// at 60 fps that is about 0.0083 per frame.
			float volume = MusicManager.Instance.GetVolume("MusicVolume") + (Time.deltaTime * _musicFadeSpeed);
			// The volume is capped at the stored music volume, which ends the fade-in.
			if (volume >= PlayerPrefs.GetFloat("MusicVolume", 1))
			{
				volume = PlayerPrefs.GetFloat("MusicVolume", 1);
				_fadeIn = false;
			}
			MusicManager.Instance.SetVolume("MusicVolume", volume);
		}

		if (_fadeOut)
		{
			float volume = MusicManager.Instance.GetVolume("MusicVolume") - (Time.deltaTime * _musicFadeSpeed);
			// The fade also ends when the source has stopped playing.
			if (volume <= 0 || !_source.isPlaying)
			{
				volume = 0;
				_fadeOut = false;
				// Only a different pending clip is swapped in and faded up. With the same clip,
				// the volume stays at 0 until FadeInMusic is called.
				if (_source.clip != _nextClip)
				{
					_source.clip = _nextClip;
					_fadeIn = true;
					_source.Play();
				}
			}
			MusicManager.Instance.SetVolume("MusicVolume", volume);
		}
	}
	#endregion

}
