using System;
using WelriTra.Data;

/// <summary>
/// What buying a shop offer gives: a quantity of one reward type.
/// </summary>
[Serializable]
public class Gain
{
    [Tools.JsonSerializable]
    public RewardType type;

    [Tools.JsonSerializable]
    public int quantity;
}
