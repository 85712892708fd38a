using UnityEngine;
using UnityEngine.Audio;

namespace Tools
{
	public static class SoundHelper
	{

		/// <summary>
		/// Plays a clip at a given position
		/// </summary>
		/// <param name="clip"> The clip to be played </param>
		/// <param name="transform"> The transform to be the position and parent of the audio GO </param>
		/// <param name="followTransform"> Should the transform be parent of the audio GO </param>
		/// <param name="copyExistingAudioSource"> Should we copy the existing AudioSource componenent or create a new one </param>
		/// <returns> The audio GO played </returns>
		public static GameObject PlayClipAtPosition (AudioClip clip, Transform transform, bool followTransform = false, bool copyExistingAudioSource = false)
		{		
			GameObject newAudio = null;
			// Loaded on every call; without an "AudioMixer" resource the clip plays on the default
			// output.
			AudioMixer mixer = Resources.Load("AudioMixer") as AudioMixer;

			// With a null clip nothing is created and null is returned; otherwise transform must
			// not be null. The object is destroyed 0.1 s after the clip length, e.g. at 2.0 s for
			// a 1.9 s clip.
			if (clip != null)
			{
				//Create an empty game object
				newAudio = new GameObject ("TempAudio for " + transform.name);
				newAudio.transform.position = transform.position;

				if (followTransform)
				{
					FollowTransform followTrans = newAudio.AddComponent<FollowTransform>();
					followTrans.Target = transform;
				}
				
				//Create a new audio source
				AudioSource audio = copyExistingAudioSource ? transform.GetComponent<AudioSource> () : null;
				if (audio != null)
				{
					audio = newAudio.CopyComponent(audio);
				}
				else
				{
					audio = newAudio.AddComponent<AudioSource> ();
				}

				//Define the clip
				if (mixer != null)
				{
					// Throws if the mixer has no group matching "SoundFX".
					audio.outputAudioMixerGroup = mixer.FindMatchingGroups("SoundFX")[0];
				}
				audio.clip = clip;

				//Play it
				audio.Play ();

				//Destroy it after the clip length
				Object.Destroy (newAudio, clip.length + 0.1f);
			}

			//return it in case we need to do something with it
			return newAudio;
		}
	}
}
