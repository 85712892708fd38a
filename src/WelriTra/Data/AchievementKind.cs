/*
 * Defines achievement kinds with explicit values: a small block from 0 to 5, then a separate block
 * starting at 10000.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra.Data
{
  public enum AchievementKind
  {
    None = 0,
    Quests = 1,
    Crystallize = 2,
    Fusion = 3,
    Lair = 4,
    Blockchain = 5,

    MountainMiners = 10000,
    Askian = 10001,
    TownsOfTrade = 10002,
    MechAndMagic = 10003,

    CompleteFirstTwoLevels = 10004,
    CompleteFirstFourLevels = 10005,

    UpgradeCard = 10006,
  }
}
