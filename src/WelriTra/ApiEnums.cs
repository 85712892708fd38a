/*
 * Gathers shared string constants and small types for the WelriTra API code: key names and key
 * formats, request parameter names, a struct describing one request, and a few enums. Being const,
 * each string is copied into calling code at build time, so changing one needs those callers
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using Tools;

namespace WelriTra
{       
  internal static class Keys
  {
    public const string DeckKeyName = "deck";
    public const string BestCompletedLevelKeyName = "best_completed_level";
    public const string PlayerInfoKeyName = "info";
    /// <summary>
    /// Format string with one placeholder; string.Format with 3 gives "level_status_3".
    /// </summary>
    public const string LevelStatusKeyFormat = "level_status_{0}";
    /// <summary>
    /// Takes two arguments in order; formatting with 2 and 5 gives "round_counter_2_5".
    /// </summary>
    public const string RoundCounterKeyFormat = "round_counter_{0}_{1}";
    public const string GotBaseCards = "got_base_cards";
  }

  /// <summary>
  /// Members take the implicit values 0 to 4 in declaration order, so inserting one shifts every
  /// later value.
  /// </summary>
  [JsonEnumPrefix("NotificationType")]
  public enum LocalNotificationType
  {
    Defaut,
    stamina_notif,
    raid_notif,
    Leaderboard,
    Sales,
  }

  public enum LootType
  {
    Gold, Crystals
  }

  /// <summary>
  /// Several constant names differ from their values, e.g. PlayerCardLevelId is "owned_card_id" and
  /// Opponent is "opponent_id".
  /// </summary>
  internal static class Params
  {
    public const string Username = "username";
    public const string Password = "password";
    public const string NewUsername = "new_username";
    public const string NewPassword = "new_password";
    public const string NewEmail = "new_email";
    public const string ClientVersion = "client_version";
    public const string OsVersion = "os_version";
    public const string Platform = "platform";
    public const string Publisher = "publisher";
    public const string DeviceModel = "device_model";
    public const string OperatingSystem = "operating_system";
    public const string UniqueIdentifier = "unique_identifier";
    public const string Language = "language";
    public const string IsLogin = "is_login";
    public const string PlayerCardLevelId = "owned_card_id";
    public const string PlayerCardLevelIds = "owned_card_ids";
    public const string TutorialProgression = "tutorial_progression";
    public const string LevelId = "level_id";
    public const string Level = "level";
    public const string Opponent = "opponent_id";
    public const string LevelToken = "level_token";
    public const string PlayData = "play_data";
    public const string Map = "map";
    public const string MapName = "map_name";
    public const string Achievement = "achievement";
    public const string Quest = "quest";
    public const string Receipt = "receipt";
    public const string Shop = "shop";
    public const string ShopItem = "shop_item";
    public const string IapTransactionInfos = "iap_transaction_infos";
    /// <summary>
    /// Separate from Receipt, with a different spelling and value; the two are not interchangeable.
    /// </summary>
    public const string Reciept = "reciept";
    public const string AdUserAction = "ad_user_action";
    public const string EarnedGold = "earned_gold_analytics";
    public const string WalletAddress = "wallet_address";
    public const string SignedMessage = "signed_message";
    public const string NotificationId = "notification_id";
    public const string CampaignId = "campaign_id";
  }

  /// <summary>
  /// As a struct it is copied on assignment, but copies share the same Parameters dictionary; a
  /// default instance has null MethodName and Parameters and NoCredentials false.
  /// </summary>
  public struct RequestArguments
  {
    public string MethodName;
    public Dictionary<string, object> Parameters;
    public bool NoCredentials;
  }

  public enum Publisher
  {
    Dalmerel,
    Veltelio
  }
}
