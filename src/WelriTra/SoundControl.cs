/*
 * Keeps the sound setting in PlayerPrefs and reports it to listeners once at start, then again
 * every frame.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace WelriTra
{
    public class SoundControl : MonoBehaviour
    {
        public static bool SoundOn
        {
            // The stored key holds 1 for off and 0 for on. A missing key reads as 0, so sound is
            // on by default.
            get { return PlayerPrefs.GetInt("SoundOff") <= 0; }
            set { PlayerPrefs.SetInt("SoundOff", value ? 0 : 1); }
        }

        public UnityEventWithBool OnStartValue = new UnityEventWithBool(); // displays the checkmark on/off
        public UnityEventWithBool OnUpdateValue = new UnityEventWithBool(); // displays the checkmark on/off when it's changed afterwards

        public void Toggle(bool toggleOn)
        {
            // Inverted: passing true stores sound as off.
            SoundOn = !toggleOn;
        }

        private void Start()
        {
            OnStartValue?.Invoke(SoundOn);
        }

        private void Update()
        {
            OnUpdateValue?.Invoke(SoundOn);
        }
    }
}
