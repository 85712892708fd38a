/*
 * Holds the method names that the server API understands. Each server action returns one of them
 * as its ActionName, for example ListNotifications or BlockchainizeCard. The server sees only the
 * string value, so renaming a constant leaves requests unchanged, while editing a value changes
 * what is sent.
 */
namespace WelriTra
{
	public class Methods
	{
		/// <summary>
		/// These are const fields, so their values are compiled into every caller. An edited value
		/// only takes effect in assemblies that are rebuilt.
		/// </summary>
		public const string GetAllCards = "get_all_cards";
		public const string LazyRegister = "register_lazy";
		public const string RegisterAccount = "register_account";
		public const string GetUserInfo = "get_user_info";
		public const string GetAllLocalisedText = "get_all_localised_text";
		public const string GetCollectionAndDeck = "get_collection_and_deck";
		/// <summary>
		/// The values of these three carry a "new_" prefix that their constant names lack, and it
		/// is the prefixed string that goes to the server.
		/// </summary>
		public const string GetMap = "new_get_map";
		public const string GetMapMinified = "new_get_map_min";
		public const string GetLeveL = "new_get_level";
		public const string SetDeck = "set_deck";	
		public const string SetTutorialProgression = "set_tutorial_progression";
		public const string LevelUpCard = "level_up_card";	
		public const string BlockchainizeCard = "blockchainize_card";
		public const string FuseCards = "fuse_card";
		public const string CrystallizeCards = "crystallize_cards";
		public const string SummonCard = "summon_card";
		public const string GetPvpLevel = "get_pvp_level";
		/// <summary>
		/// StartLevel and GameFinished send "start_battle" and "end_battle", so the server names
		/// differ from the constant names.
		/// </summary>
		public const string StartLevel = "start_battle";
		public const string GameFinished = "end_battle";
		public const string WaveCompleted = "complete_wave";
		public const string GetInfinitySettings = "get_infinity_settings";
		public const string GetCustomLevel = "get_custom_level";
		public const string GetAchievementsStatus = "get_achievements_status";
		public const string ClaimAchievementReward = "claim_achievement_rewards";
		public const string ClaimQuestReward = "claim_quest_rewards";
		public const string ValidateGemsPurchase = "validate_gems_purchase";
		public const string MultiplayerOpponents = "get_multiplayer_opponents";
		public const string GetShop = "get_shop";
		public const string ShopPurchase = "shop_purchase"; 
		public const string ViewedAd = "viewed_ad";
		public const string GetGameConstants = "get_game_constants";
		public const string GetPvpOpponents = "get_pvp_opponents";	
		public const string LinkWallet = "link_wallet";	
		public const string GetWalletMessage = "get_wallet_message";
		public const string ListNotifications = "list_notifications";
		public const string ConsumeNotification = "consume_notification";
		public const string ListScheduledNotifications = "list_scheduled_notifications";
		public const string GetMapList = "map_list";
		public const string AdjustAttributionChanged = "adjust_attribution_changed";
	}
}
