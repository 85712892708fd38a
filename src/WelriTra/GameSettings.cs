/*
 * Lazily loads settings assets from Resources on first access and caches each one in a static
 * field. Every property getter shares the same load, check and cache path through LoadOrGet.
 */
using UnityEngine;

namespace WelriTra
{
    public static class GameSettings
    {
        static GameConstants _gameConstants;
        static StatsGuiData _statsGuiData;
        static ElementsGuiData _elementsGuiData;
        static SpellsGuiData _spellsGuiData;
        static CurrencyGuiData _currencyGuiData;
        static CampaignPinsGuiData _campaignPinsGuiData;
        static CardRarityGuiData _cardRarityGuiData;

        public static GameConstants GameConstants
        {
            get { return LoadOrGet(ref _gameConstants, "Settings/Game Constants"); }
        }

        public static StatsGuiData StatsGuiData
        {
            get { return LoadOrGet(ref _statsGuiData, "Settings/Stats Gui Data"); }
        }

        public static ElementsGuiData ElementsGuiData
        {
            get { return LoadOrGet(ref _elementsGuiData, "Settings/Elements GUI Data"); }
        }

        public static SpellsGuiData SpellsGuiData
        {
            get { return LoadOrGet(ref _spellsGuiData, "Settings/Spells Gui Data"); }
        }

        public static CurrencyGuiData CurrencyGuiData
        {
            get { return LoadOrGet(ref _currencyGuiData, "Settings/Currency Gui Data"); }
        }

        public static CampaignPinsGuiData CampaignPinsGuiData
        {
            get { return LoadOrGet(ref _campaignPinsGuiData, "Settings/Campaign Pins Gui Data"); }
        }

        public static CardRarityGuiData CardRarityGuiData
        {
            get { return LoadOrGet(ref _cardRarityGuiData, "Settings/Card Rarity Gui Data"); }
        }

        /// <summary>
        /// Loads only when the cached field is null. The ref parameter lets one helper fill
        /// whichever field the caller passes.
        /// </summary>
        static T LoadOrGet<T>(ref T obj, string path) where T : Object
        {
            // Unity's overloaded null check also treats a destroyed asset as null, which triggers
            // a reload.
            if (obj == null)
            {
                // The explicit cast throws if the asset at path is not a T. A missing asset leaves
                // the field null, logs an error, and is tried again on the next access.
                obj = (T)Resources.Load(path);
                if (obj == null)
                    Debug.LogError("Faild to load resource " + path);
            }

            return obj;
        }
    }
}
