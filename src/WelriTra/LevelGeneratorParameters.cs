/*
 * Describes how a generated level is built: its cost and reward, how many waves there are and how
 * the per-wave settings repeat, which enemies each wave gets, and the area where cards are placed.
 * The private constructor sets up a default three-wave level, and CreateFromJsonDict starts from
 * those defaults before reading the flagged fields from the dictionary. NumMandatoryCardsPerWave
 * and MandatoryCards carry no JSON attribute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace WelriTra
{
    public class LevelGeneratorParameters
    {
        [Tools.JsonSerializable]
        public int StaminaCost;

        [Tools.JsonSerializableOptional]
        public int GoldReward;

        [Tools.JsonSerializable]
        public string GoldEarningRule;

        [Tools.JsonSerializable]
        public int WavesCount;

        /// <summary>
        /// 1-based number of the parameter wave to go back to once Waves runs out.
        /// </summary>
        [Tools.JsonSerializable]
        public int RepeatStartWaveNum;

        /// <summary>
        /// Added to the wave handicap each time generation wraps around Waves.
        /// </summary>
        [Tools.JsonSerializable]
        public float RepeatHandicap { get; private set; }

        [Tools.JsonSerializable]
        public WaveGeneratorParameters[] Waves;

        /// <summary>
        /// Zero puts no mandatory card in any wave but the last, which takes all the remaining
        /// ones.
        /// </summary>
        public int NumMandatoryCardsPerWave;
        public Data.PlayerCardLevel[] MandatoryCards;

        [Tools.JsonSerializableOptional]
        public Vector2 TopLeft;

        [Tools.JsonSerializableOptional]
        public Vector2 BottomRight;

        [Tools.JsonSerializableOptional]
        public float MinimumDistance;

        #region Methods

        private LevelGeneratorParameters()
        {
            WavesCount = 3;

            // Gold for the last default wave: PlayerInfo.MpVictoryGoldReward, or 40 when there is
            // no player info.
            int gold = ServerConnection.PlayerInfo == null ? 40 : ServerConnection.PlayerInfo.MpVictoryGoldReward;
            // Three default waves of three enemies each: legendary at ranks 1, 1 and 2, then
            // common at 2, 2 and 3, then common at 2, 3 and 3; only the last pays gold.
            Waves = new WaveGeneratorParameters[]
            {
new WaveGeneratorParameters() {
     GoldReward = 0,
     Enemies = new CardsParameters[]
     {
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Legendary}, EvolutionRanks = new int[] {1} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Legendary}, EvolutionRanks = new int[] {1} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Legendary}, EvolutionRanks = new int[] {2} }
     }
},

new WaveGeneratorParameters() {
     GoldReward = 0,
     Enemies = new CardsParameters[]
     {
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {2} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {2} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {3} }
     }
},

new WaveGeneratorParameters() {
     GoldReward = gold,
     Enemies = new CardsParameters[]
     {
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {2} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {3} },
new CardsParameters() { Rarities = new Data.CardRarity[] {Data.CardRarity.Common}, EvolutionRanks = new int[] {3} }
     }
}
            };

            // Default placement area spans x from -80 to 80 and y from -40 to 160; TopLeft holds
            // the larger y.
            TopLeft = new Vector2(-80, 160);
            BottomRight = new Vector2(80, -40);
            MinimumDistance = 80;
        }

        public Vector2 GetRandomPosition()
        {
            // Float Random.Range includes both ends; y runs from BottomRight up to TopLeft.
            return new Vector2(
            UnityEngine.Random.Range(TopLeft.x, BottomRight.x),
            UnityEngine.Random.Range(BottomRight.y, TopLeft.y));
        }

        #endregion Methods

        #region Static methods

        public static LevelGeneratorParameters CreateDefault()
        {
            return new LevelGeneratorParameters();
        }

        public static LevelGeneratorParameters CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            // Starts from the constructor's defaults rather than an empty object, then reads the
            // flagged fields over them.
            LevelGeneratorParameters result = new LevelGeneratorParameters();
            Tools.JsonSerialization.DeserializeFlaggedProperties<LevelGeneratorParameters>(result, jsonDict, true);
            return result;
        }

        #endregion Static methods

        /// <summary>
        /// Each entry yields one enemy card; a null or empty filter means any value.
        /// </summary>
        public class CardsParameters
        {
            [Tools.JsonSerializableOptional]
            public Data.CardRarity[] Rarities;

            [Tools.JsonSerializableOptional]
            public int[] EvolutionRanks;

            [Tools.JsonSerializableOptional]
            public int[] Levels;

            [Tools.JsonSerializableOptional]
            public Element[] Elements;
        }

        public class WaveGeneratorParameters
        {
            [Tools.JsonSerializable]
            public int GoldReward;

            [Tools.JsonSerializable]
            public CardsParameters[] Enemies;
        }
    }
}
