/*
 * Serializable pairing of a ButtonName with the Selectable it refers to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra.Tutorial
{
    [System.Serializable]
    public class ButtonReference
    {
        public ButtonName name;
        public Selectable button;
    }
}
