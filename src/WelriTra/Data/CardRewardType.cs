/*
 * Pairs two values per card rarity: each Min member is twice the rarity value and the plain member
 * one more, so Epic is 2*2+1=5.
 */
using Tools;

namespace WelriTra.Data
{
    [JsonEnumPrefix("RewardCardRandomRandom")]
    public enum CardRewardType
    {
        MinCommon = 0,
        Common = 1,
        MinRare = MinCommon + 2 * (int)CardRarity.Rare,
        Rare = MinRare + 1,
        MinEpic = MinCommon + 2 * (int)CardRarity.Epic,
        Epic = MinEpic + 1,
        MinLegendary = MinCommon + 2 * (int)CardRarity.Legendary,
        Legendary = MinLegendary + 1,
    }
}
