/*
 * Holds a starter quest reward read from JSON: a type string plus gold and crystal amounts, all
 * with private setters.
 */
using Tools;
using UnityEngine;

namespace WelriTra.Data
{
    public class StarterQuestReward
    {
        [JsonSerializable]
        public string Type
        {
            get;
            private set;
        }

        [JsonSerializable]
        public int Gold
        {
            get;
            private set;
        }

        [JsonSerializable]
        public int Crystals
        {
            get;
            private set;
        }
    }
}
