/*
 * Builds a random level from generation parameters and a fixed set of cards. GenerateLevel first
 * groups the cards by rarity and evolution rank and returns null if any of the twelve groups is
 * empty. Each wave then gets some of the player's mandatory cards plus one enemy card per
 * CardsParameters entry, filtered by rarity, rank, level and element, each placed at a random spot
 * kept apart from earlier ones. When the parameter waves run out, generation loops back to a
 * repeat start wave and raises the handicap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelriTra
{
    public class LevelGenerator
    {
        /// <summary>
        /// Copied once at construction, so later changes to the source sequence aren't seen.
        /// </summary>
        private Data.Card[] _allCards;

        public LevelGenerator(IEnumerable<Data.Card> allCards)
        {
            _allCards = allCards.ToArray();
        }

        public Data.Level GenerateLevel(int levelId, LevelGeneratorParameters genParams)
        {
            if (genParams == null || genParams.Waves == null || genParams.Waves.Length == 0)
            {
                throw new ArgumentException("parameters");
            }

            // All rarity values, used when a CardsParameters entry names none.
            Data.CardRarity[] rarities = Enum.GetValues(typeof(Data.CardRarity)) as Data.CardRarity[];
            int[] evoRanks = new int[] { 1, 2, 3 };

            Data.Card[][] commonCardPerEvo = new Data.Card[3][];
            Data.Card[][] rareCardPerEvo = new Data.Card[3][];
            Data.Card[][] epicCardPerEvo = new Data.Card[3][];
            Data.Card[][] legendaryCardPerEvo = new Data.Card[3][];

            // Indexed by (int)rarity and then evolution rank minus one; the loop below fills it
            // for rarity values 0 to 3.
            Data.Card[][][] cardsPerRarityAndPerEvo = new Data.Card[][][] {
commonCardPerEvo,
rareCardPerEvo,
epicCardPerEvo,
legendaryCardPerEvo
            };

            for (int i = 0; i < 4; ++i)
            {
                Data.CardRarity rarity = (Data.CardRarity)i;
                for (int evoRank = 1; evoRank <= 3; ++evoRank)
                {
                    Data.Card[] cardForRarity = _allCards.Where(c => c.EvolutionRank == evoRank && c.Rarity == rarity).ToArray();
                    if (cardForRarity.Length == 0)
                    {
                        Debug.LogError("No card for rarity " + rarity + " and evolution rank " + evoRank);
                        // One missing rarity and rank pair aborts the whole level instead of being
                        // skipped.
                        return null;
                    }
                    cardsPerRarityAndPerEvo[i][evoRank - 1] = cardForRarity;
                }
            }

            // Consumed as cards are picked, so each mandatory card appears in at most one wave.
            List<Data.PlayerCardLevel> mandatoryCards = new List<Data.PlayerCardLevel>();
            if (genParams.MandatoryCards != null)
                mandatoryCards.AddRange(genParams.MandatoryCards);

            // WavesCount, not Waves.Length, sets how many waves are made; the parameter waves are
            // cycled to fill them.
            int nWaves = genParams.WavesCount;
            Data.Wave[] waves = new Data.Wave[nWaves];
            int currentParamsWave = 0;
            float handicap = 0;
            for (int nWave = 0; nWave < nWaves; ++nWave)
            {
                List<Data.CardInstance> cards = new List<Data.CardInstance>();

                // Every wave but the last takes up to NumMandatoryCardsPerWave and the last takes
                // all that remain; 5 cards, 2 per wave and 3 waves give 2, 2 and 1.
                int mandatoryCardCount = nWave < nWaves - 1 ? Mathf.Min(genParams.NumMandatoryCardsPerWave, mandatoryCards.Count) : mandatoryCards.Count;
                for (int nMandatoryCard = 0; nMandatoryCard < mandatoryCardCount; ++nMandatoryCard)
                {
                    Vector2 position = GetRandomPos(genParams, cards);
                    // Removed right after the pick so it can't be picked again, even when its card
                    // level isn't found.
                    Data.PlayerCardLevel playerCard = mandatoryCards.RandomPick();
                    mandatoryCards.Remove(playerCard);

                    Data.CardLevel cardLevel = ServerConnection.FindCardLevel(playerCard);
                    if (cardLevel != null)
                    {
                        cards.Add(new Data.CardInstance(cardLevel.Card.Unid, cardLevel.LevelNumber, position.x, position.y));
                    }
                    else if (playerCard != null)
                    {
                        Debug.LogError("Unknown card level: " + playerCard.LevelUnid);
                    }
                    else
                    {
                        Debug.LogError("Null card: " + cardLevel);
                    }
                }

                var waveGenParams = genParams.Waves.SafeGetItem(currentParamsWave);
                LevelGeneratorParameters.CardsParameters[] cardsParamsArray = waveGenParams.Enemies;
                foreach (var enemyStats in cardsParamsArray)
                {
                    Data.CardRarity r;
                    if (enemyStats.Rarities != null && enemyStats.Rarities.Length > 0)
                        r = enemyStats.Rarities.RandomPick();
                    else
                        r = rarities.RandomPick();

                    int evoRank;
                    if (enemyStats.EvolutionRanks != null && enemyStats.EvolutionRanks.Length > 0)
                        evoRank = enemyStats.EvolutionRanks.RandomPick();
                    else
                        evoRank = evoRanks.RandomPick();

                    var cardsForRarity = cardsPerRarityAndPerEvo[(int)r].SafeGetItem(evoRank - 1);
                    if (cardsForRarity.Length > 0)
                    {
                        if (enemyStats.Levels != null && enemyStats.Levels.Length > 0)
                        {
                            // Keeps cards whose level range 1 to GetMaxLevel holds at least one
                            // requested level; if none qualify, the unfiltered group is kept.
                            var cardsWithLevel = cardsForRarity
                                .Where(c => {
                                    for (int i = 1; i <= c.GetMaxLevel(); ++i)
                                    {
                                        if (enemyStats.Levels.Contains(i))
                                            return true;
                                    }
                                    return false;
                                })
                                .ToArray();
                            if (cardsWithLevel.Length > 0)
                                cardsForRarity = cardsWithLevel;
                        }

                        if (enemyStats.Elements != null && enemyStats.Elements.Length > 0)
                        {
                            // Same fallback: an element filter that matches nothing is ignored.
                            var cardsWithElement = cardsForRarity
                                .Where(c => enemyStats.Elements.Contains(c.Element))
                                .ToArray();
                            if (cardsWithElement.Length > 0)
                                cardsForRarity = cardsWithElement;
                        }

                        Data.Card card = cardsForRarity.RandomPick();
                        int level;
                        // Requested levels the chosen card can't reach are dropped, so levels {3,
                        // 7} on a card with max level 5 leave {3}, and none left gives level 1;
                        // with no levels requested, the integer Random.Range excludes its upper
                        // bound, giving 1 to GetMaxLevel.
                        if (enemyStats.Levels != null && enemyStats.Levels.Length > 0)
                        {
                            List<int> levels = new List<int>(enemyStats.Levels);
                            levels.RemoveAll(l => l < 1 || l > card.GetMaxLevel());
                            if (levels.Count == 0)
                                level = 1;
                            else
                                level = levels.RandomPick();
                        }
                        else
                            level = 1 + UnityEngine.Random.Range(0, card.GetMaxLevel());
                        Vector2 position = GetRandomPos(genParams, cards);
                        cards.Add(new Data.CardInstance(card.Unid, level, position.x, position.y));
                    }
                }

                // A wave with no placed card aborts the level.
                if (cards.Count == 0)
                {
                    Debug.LogError("No card for wave " + (nWave + 1));
                    return null;
                }

                waves[nWave] = new Data.Wave(string.Empty, waveGenParams.GoldReward, cards, new Data.WidgetInstance[] { }, handicap);

                // Example: 3 parameter waves, RepeatStartWaveNum 2 and WavesCount 6 use parameter
                // sets 0, 1, 2, 1, 2, 1; waves 4 and 5 carry one RepeatHandicap and wave 6 carries
                // two.
                ++currentParamsWave;
                if (currentParamsWave >= genParams.Waves.Length)
                {
                    currentParamsWave = genParams.RepeatStartWaveNum - 1;
                    handicap += genParams.RepeatHandicap;
                }
            }

            Debug.Log("Generated level with " + waves.Length + " waves");

            // The level's gold reward comes from genParams, while each wave carries its own from
            // its parameter wave.
            return new Data.Level(levelId, "Generated Level", string.Empty, genParams.StaminaCost, genParams.GoldReward, waves, null);
        }

        private Vector2 GetRandomPos(LevelGeneratorParameters parameters, List<Data.CardInstance> cardInstances)
        {
            Vector2 result;

            // Caps retries at 100; if no spot is far enough, the last random position is used
            // anyway.
            int maxTest = 100;
            do
            {
                result = parameters.GetRandomPosition();
                --maxTest;
            }
            while (!IsFarEnough(cardInstances, result, parameters.MinimumDistance) && maxTest > 0);

            return result;
        }

        private static bool IsFarEnough(IEnumerable<Data.CardInstance> cardInstances, Vector2 pos, float minDist)
        {
            // True for an empty list, so the first card in a wave takes the first random position.
            return cardInstances.All(c => Vector2.Distance(c.Position, pos) >= minDist);
        }
    }
}
