// Stand-in for the Unity engine (UnityEngine.dll): audio. There is no sound output: sources, clips and
// mixers keep the values the game sets (clip, volume, playing state, mixer parameters).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool m_Playing;
		bool m_Paused;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying { get { return m_Playing && !m_Paused && clip != null; } }

		public void Play() { m_Playing = true; m_Paused = false; }
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause() { m_Paused = true; }
		public void UnPause() { m_Paused = false; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; internal set; }
	}

	/// <summary>
	/// A mixer asset: its groups and its exposed parameters. Loaded from Resources like a settings asset
	/// ("groups": names, "parameters": name to value).
	/// </summary>
	public class AudioMixer : Object
	{
		[SerializeField] string[] groups = new string[0];
		[SerializeField] List<string> parameters = new List<string>();
		readonly Dictionary<string, float> m_Values = new Dictionary<string, float>();
		Dictionary<string, AudioMixerGroup> m_Groups;

		public bool SetFloat(string name, float value)
		{
			if (!parameters.Contains(name))
				return false;
			m_Values[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			value = 0f;
			if (!parameters.Contains(name))
				return false;
			m_Values.TryGetValue(name, out value);
			return true;
		}

		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			if (m_Groups == null)
				m_Groups = groups.ToDictionary(g => g, g => new AudioMixerGroup { name = g, audioMixer = this });
			return m_Groups.Values.Where(g => g.name.Contains(subPath ?? string.Empty)).ToArray();
		}
	}
}
