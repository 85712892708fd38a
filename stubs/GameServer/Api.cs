// Stand-in for the game's API server: the methods it answers. Not the real server. Static game data
// (cards, map, constants, shop, texts...) comes from Data/; each account's state is kept in memory.
// Answers are computed from the request: a summon adds a card and spends gold, a battle needs a token
// from start_battle, a wrong password is refused...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed class Api
	{
		/// <summary>The salt the client hashes passwords with (ServerConnection.HashPassword).</summary>
		const string PasswordSalt = "PASSWORD_SALT_PLACEHOLDER";

		readonly Dictionary<string, Func<Dictionary<string, string>, Account, JsonObject>> _methods;
		readonly HashSet<string> _withoutCredentials = new HashSet<string>
		{
			"register_lazy", "get_all_cards", "new_get_map_min", "new_get_map", "new_get_level", "get_game_constants", "get_all_localised_text", "get_shop"
		};

		readonly JsonObject _cards = Load("cards.json");
		readonly JsonObject _map = Load("map.json");
		readonly JsonObject _constants = Load("constants.json");
		readonly JsonObject _shop = Load("shop.json");
		readonly JsonObject _texts = Load("texts.json");
		readonly JsonObject _world = Load("world.json");
		readonly Dictionary<int, JsonObject> _cardByUnid = new Dictionary<int, JsonObject>();
		readonly Dictionary<int, Tuple<JsonObject, int>> _cardLevelByUnid = new Dictionary<int, Tuple<JsonObject, int>>();
		readonly Dictionary<int, JsonObject> _levelById = new Dictionary<int, JsonObject>();
		readonly Random _random = new Random();
		int _nextPlayerId = 1;
		int _nextOwnedCardId = 1;

		public Api()
		{
			foreach (JsonObject card in _cards["cards"].AsArray())
			{
				_cardByUnid[Int(card, "unid")] = card;
				var levels = card["levels"].AsArray();
				for (int i = 0; i < levels.Count; i++)
					_cardLevelByUnid[Int(levels[i], "unid")] = Tuple.Create(card, i + 1);
			}
			foreach (var level in MapLevels())
				_levelById[Int(level, "id")] = level;

			_methods = new Dictionary<string, Func<Dictionary<string, string>, Account, JsonObject>>
			{
				{ "register_lazy", RegisterLazy },
				{ "register_account", RegisterAccount },
				{ "get_user_info", (f, a) => WithPlayer(new JsonObject(), a) },
				{ "get_collection_and_deck", (f, a) => Collection(a) },
				{ "get_all_cards", (f, a) => (JsonObject)_cards.DeepClone() },
				{ "new_get_map", (f, a) => (JsonObject)_map.DeepClone() },
				{ "new_get_map_min", (f, a) => MinifiedMap() },
				{ "new_get_level", GetLevel },
				{ "get_game_constants", (f, a) => (JsonObject)_constants.DeepClone() },
				{ "get_all_localised_text", GetTexts },
				{ "get_shop", (f, a) => (JsonObject)_shop.DeepClone() },
				{ "summon_card", Summon },
				{ "level_up_card", LevelUp },
				{ "fuse_card", Fuse },
				{ "crystallize_cards", Crystallize },
				{ "set_deck", SetDeck },
				{ "set_tutorial_progression", SetTutorialProgression },
				{ "start_battle", StartBattle },
				{ "complete_wave", CompleteWave },
				{ "end_battle", EndBattle },
				{ "get_pvp_opponents", (f, a) => new JsonObject { ["opponents"] = PvpOpponents(a) } },
				{ "get_pvp_level", GetPvpLevel },
				{ "get_multiplayer_opponents", (f, a) => MultiplayerOpponents(a) },
				{ "get_custom_level", (f, a) => new JsonObject { ["level"] = _world["customLevel"].ToJsonString() } },
				{ "get_infinity_settings", (f, a) => new JsonObject { ["levelGenParams"] = _world["infinity"].DeepClone() } },
				{ "get_achievements_status", (f, a) => AchievementsStatus(a) },
				{ "claim_achievement_rewards", ClaimAchievement },
				{ "claim_quest_rewards", ClaimQuest },
				{ "shop_purchase", ShopPurchase },
				{ "validate_gems_purchase", ValidateGemsPurchase },
				{ "viewed_ad", ViewedAd },
				{ "get_wallet_message", GetWalletMessage },
				{ "link_wallet", LinkWallet },
				{ "list_notifications", (f, a) => new JsonObject { ["notifications"] = new JsonArray(a.Notifications.Select(n => n.DeepClone()).ToArray()) } },
				{ "consume_notification", ConsumeNotification },
				{ "list_scheduled_notifications", (f, a) => new JsonObject { ["scheduledNotifications"] = _world["scheduledNotifications"].DeepClone() } },
				{ "blockchainize_card", Blockchainize },
				{ "adjust_attribution_changed", AttributionChanged },
			};
		}

		#region State

		public sealed class OwnedCard
		{
			public int Id;
			public int LevelUnid;
			public bool Blockchain;
		}

		public sealed class Battle
		{
			public int LevelId;
			public int WavesCompleted;
			public int Gold;
			/// <summary>The gold of each wave, and of the victory, as the level the client plays gives them.</summary>
			public int[] WaveGold;
			public int Reward;
			public int Waves { get { return WaveGold.Length; } }
			/// <summary>A duel's opponent; null for the other battles.</summary>
			public JsonObject Opponent;
		}

		public sealed class Account
		{
			public int PlayerId;
			public string Username;
			public string PasswordHash;
			public string Email;
			public bool Lazy;
			public int Gold, Gems, Crystals, Stamina, MaxStamina, Scouts, MaxScouts, ExperienceLevel, PvpRank, PvpRankRewarded;
			public int SummonGoldCost, SummonGemsCost, MpVictoryGoldReward;
			public DateTime StaminaTime = DateTime.UtcNow, ScoutsTime = DateTime.UtcNow, BlockchainizeRefill;
			public readonly List<int> CompletedLevels = new List<int>();
			public readonly List<OwnedCard> Collection = new List<OwnedCard>();
			public int[] Deck = new int[4];
			public JsonObject TutorialProgression;
			public readonly Dictionary<int, Battle> Battles = new Dictionary<int, Battle>();
			public readonly List<JsonObject> Notifications = new List<JsonObject>();
			public readonly Dictionary<string, int> Counters = new Dictionary<string, int>();
			public readonly Dictionary<string, int> ClaimedLevels = new Dictionary<string, int>();
			public bool WalletLinked, DisplayAd;
			public string WalletMessage;
			public JsonObject Attribution;

			public int Count(string counter) { int v; return Counters.TryGetValue(counter, out v) ? v : 0; }
			public void Add(string counter, int amount) { Counters[counter] = Count(counter) + amount; }
		}

		/// <summary>The accounts, by user name.</summary>
		public Dictionary<string, Account> Accounts { get; } = new Dictionary<string, Account>();

		/// <summary>When set, every request is answered with this API address to use instead, and nothing else.</summary>
		public string RedirectTo { get; set; }

		/// <summary>A request from a client older than this is answered UPDATE_APP, but for the texts.</summary>
		public double MinClientVersion { get; set; }

		/// <summary>
		/// The app store that would confirm a receipt can't be had here: every receipt is refused
		/// unless a test says the store confirmed it.
		/// </summary>
		public bool StoreConfirmsReceiptsForTests { get; set; }

		#endregion

		#region Dispatch

		public static JsonObject Error(string message) { return new JsonObject { ["error"] = message }; }

		public JsonObject Handle(string method, Dictionary<string, string> form)
		{
			// The address has moved: the game is only told where to.
			if (RedirectTo != null)
				return new JsonObject { ["data"] = new JsonObject { ["apiEndpointRedirection"] = RedirectTo } };
			Func<Dictionary<string, string>, Account, JsonObject> handler;
			if (!_methods.TryGetValue(method, out handler))
				return Error("Unknown method " + method);

			// An older game is told to update, whatever it asks but the texts that tell the player so.
			double version;
			if (method != "get_all_localised_text" && double.TryParse(Param(form, "client_version"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out version)
			    && version < MinClientVersion)
				return Error("UPDATE_APP");

			Account account = null;
			string username = Param(form, "username");
			if (!string.IsNullOrEmpty(username) && Accounts.TryGetValue(username, out account))
			{
				if (account.PasswordHash != Param(form, "password"))
				{
					if (!_withoutCredentials.Contains(method))
						return Error("Invalid credentials");
					account = null;
				}
			}
			else if (!_withoutCredentials.Contains(method))
			{
				return Error("Invalid username");
			}

			JsonObject answer = handler(form, account);
			if (!answer.ContainsKey("error"))
				answer["data"] = new JsonObject { ["serverStatus"] = _world["serverStatus"].DeepClone() };
			return answer;
		}

		static string Param(Dictionary<string, string> form, string name)
		{
			string value;
			return form.TryGetValue(name, out value) ? value : null;
		}

		static int IntParam(Dictionary<string, string> form, string name)
		{
			int value;
			return int.TryParse(Param(form, name), out value) ? value : 0;
		}

		static int[] IdList(string text)
		{
			return (text ?? string.Empty).Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToArray();
		}

		static JsonObject Load(string file)
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file))).AsObject();
		}

		static int Int(JsonNode node, string name)
		{
			var value = node[name];
			return value == null ? 0 : value.GetValue<int>();
		}

		public static string HashPassword(string password)
		{
			byte[] hash = SHA1.HashData(Encoding.ASCII.GetBytes(PasswordSalt + password));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		#endregion

		#region Accounts and player info

		JsonObject RegisterLazy(Dictionary<string, string> form, Account unused)
		{
			string username;
			do
			{
				username = "lazy" + _random.Next(0x100000, 0xFFFFFF).ToString("x");
			}
			while (Accounts.ContainsKey(username));
			string password = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
			NewAccount(username, password, true);
			return new JsonObject { ["credentials"] = new JsonObject { ["username"] = username, ["password"] = password } };
		}

		/// <summary>A new account with the starting resources, cards and team of the data set.</summary>
		public Account NewAccount(string username, string password, bool lazy)
		{
			var start = _world["newPlayer"];
			var account = new Account
			{
				PlayerId = _nextPlayerId++,
				Username = username,
				PasswordHash = HashPassword(password),
				Lazy = lazy,
				Gold = Int(start, "gold"),
				Gems = Int(start, "gems"),
				Crystals = Int(start, "crystals"),
				MaxStamina = Int(start, "maxStamina"),
				MaxScouts = Int(start, "maxScouts"),
				SummonGoldCost = Int(start, "summonGoldCost"),
				SummonGemsCost = Int(start, "summonGemsCost"),
				MpVictoryGoldReward = Int(start, "mpVictoryGoldReward"),
				DisplayAd = (bool)start["displayAd"],
				BlockchainizeRefill = DateTime.UtcNow.AddSeconds(Int(_world, "blockchainizePeriod")),
			};
			account.Stamina = account.MaxStamina;
			account.Scouts = account.MaxScouts;
			// The team's slots, each with a card's level or empty (0).
			var deck = start["deck"].AsArray().Select(n => n.GetValue<int>()).ToArray();
			for (int i = 0; i < deck.Length; i++)
				if (deck[i] > 0)
					account.Deck[i] = GiveCard(account, deck[i]).Id;
			account.Notifications.AddRange(start["notifications"].AsArray().Select(n => (JsonObject)n.DeepClone()));
			Accounts[username] = account;
			return account;
		}

		JsonObject RegisterAccount(Dictionary<string, string> form, Account account)
		{
			string username = Param(form, "new_username");
			string email = Param(form, "new_email");
			string password = Param(form, "new_password");
			if (!account.Lazy)
				return Error("Account already registered");
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
				return Error("Missing field");
			if (Accounts.ContainsKey(username))
				return Error("Username already taken");
			Accounts.Remove(account.Username);
			account.Username = username;
			account.Email = email;
			account.PasswordHash = HashPassword(password);
			account.Lazy = false;
			Accounts[username] = account;
			return new JsonObject { ["message"] = "success" };
		}

		/// <summary>Stamina and scouts come back one point per refill period, up to the maximum.</summary>
		void RefillStamina(Account account)
		{
			Refill(ref account.Stamina, account.MaxStamina, ref account.StaminaTime, Int(_constants, "staminaRefillRate"));
			Refill(ref account.Scouts, account.MaxScouts, ref account.ScoutsTime, Int(_constants, "scoutsRefillRate"));
		}

		static void Refill(ref int value, int max, ref DateTime time, int rate)
		{
			if (value >= max)
			{
				time = DateTime.UtcNow;
				return;
			}
			int gained = (int)((DateTime.UtcNow - time).TotalSeconds / rate);
			value = Math.Min(max, value + gained);
			time = time.AddSeconds(gained * rate);
		}

		JsonObject PlayerInfo(Account account)
		{
			RefillStamina(account);
			// The blockchainized cards are counted again each period.
			for (int period = Int(_world, "blockchainizePeriod"); DateTime.UtcNow >= account.BlockchainizeRefill; account.BlockchainizeRefill = account.BlockchainizeRefill.AddSeconds(period))
				account.Counters.Remove("blockchainized");
			int rate = Int(_constants, "staminaRefillRate");
			var info = new JsonObject
			{
				["playerId"] = account.PlayerId,
				["gold"] = account.Gold,
				["gems"] = account.Gems,
				["crystals"] = account.Crystals,
				["completedLevels"] = new JsonArray(account.CompletedLevels.Select(l => (JsonNode)l).ToArray()),
				["stamina"] = account.Stamina,
				["staminaNextGain"] = account.Stamina >= account.MaxStamina ? 0 : rate - (int)(DateTime.UtcNow - account.StaminaTime).TotalSeconds,
				["maxStamina"] = account.MaxStamina,
				["displayAd"] = account.DisplayAd,
				["scouts"] = account.Scouts,
				["scoutsNextGain"] = account.Scouts >= account.MaxScouts ? 0 : Int(_constants, "scoutsRefillRate") - (int)(DateTime.UtcNow - account.ScoutsTime).TotalSeconds,
				["maxScouts"] = account.MaxScouts,
				["summonGoldCost"] = account.SummonGoldCost,
				["summonGemsCost"] = account.SummonGemsCost,
				["gameCardsVersion"] = Int(_cards, "version"),
				["mpVictoryGoldReward"] = account.MpVictoryGoldReward,
				["walletLinked"] = account.WalletLinked,
				["blockchainizationEnabled"] = account.WalletLinked,
				["cardBlockchainizeMax"] = 3,
				["cardBlockchainizedCount"] = account.Count("blockchainized"),
				["cardBlockchainizeRefillTimestamp"] = new DateTimeOffset(account.BlockchainizeRefill).ToUnixTimeSeconds(),
				["pendingAchievementClaims"] = ClaimableAchievements.Sum(a => AchievementLevel(account, a) - Claimed(account, a)),
				["pendingQuestClaims"] = _world["quests"].AsArray().Count(q => (bool)QuestStatus(account, q)["claimable"]),
			};
			if (account.TutorialProgression != null)
				info["tutorialProgression"] = account.TutorialProgression.DeepClone();
			return info;
		}

		/// <summary>
		/// The player's info goes with the answer; a level of experience reached since the last
		/// answer comes with it too, with the one more point of maximum stamina it brings, and so
		/// does a duel rank won (with its rewards) or lost.
		/// </summary>
		JsonObject WithPlayer(JsonObject answer, Account account)
		{
			var claims = new JsonArray();
			int level = AchievementLevel(account, "experienceAchievement");
			if (level > account.ExperienceLevel)
			{
				account.MaxStamina += level - account.ExperienceLevel;
				account.ExperienceLevel = level;
				var reward = new JsonObject { ["type"] = "MAX_STAMINA", ["value"] = account.MaxStamina };
				claims.Add(new JsonObject { ["achievement"] = "experienceAchievement", ["levelPassed"] = level, ["rewards"] = new JsonArray(reward) });
			}
			int rank = AchievementLevel(account, "pvpExperienceAchievement");
			if (rank != account.PvpRank)
			{
				var rewards = new JsonArray();
				// Each rank's card is given once, the first time the rank is reached.
				for (; account.PvpRankRewarded < rank; account.PvpRankRewarded++)
					foreach (var reward in Grant(account, (string)_world["pvpRankReward"]["type"], Int(_world["pvpRankReward"], "value")).ToList())
						rewards.Add(reward);
				claims.Add(new JsonObject { ["achievement"] = "pvpExperienceAchievement", ["levelPassed"] = rank, ["lostRank"] = rank < account.PvpRank, ["rewards"] = rewards });
				account.PvpRank = rank;
			}
			if (claims.Count > 0)
				answer["autoClaimedAchievementsRewards"] = claims;
			answer["playerInfo"] = PlayerInfo(account);
			return answer;
		}

		#endregion

		#region Cards

		static JsonObject OwnedCardJson(OwnedCard card)
		{
			return new JsonObject { ["id"] = card.Id, ["cardLevel"] = card.LevelUnid, ["blockchain"] = card.Blockchain };
		}

		JsonObject Collection(Account account)
		{
			return new JsonObject
			{
				["collection"] = new JsonArray(account.Collection.Select(c => (JsonNode)OwnedCardJson(c)).ToArray()),
				// One entry per team slot, an empty object for an empty slot.
				["deck"] = new JsonArray(account.Deck.Select(id => account.Collection.FirstOrDefault(c => c.Id == id))
				                                    .Select(c => (JsonNode)(c == null ? new JsonObject() : OwnedCardJson(c))).ToArray())
			};
		}

		public OwnedCard GiveCard(Account account, int levelUnid)
		{
			var card = new OwnedCard { Id = _nextOwnedCardId++, LevelUnid = levelUnid };
			account.Collection.Add(card);
			return card;
		}

		/// <summary>A card of the first evolution rank, at level 1, rarer ones less often.</summary>
		int RandomCardLevel()
		{
			var pool = _cardByUnid.Values.Where(c => Int(c, "evolutionRank") == 1).ToList();
			var weighted = pool.SelectMany(c => Enumerable.Repeat(c, 8 >> RarityIndex(c))).ToList();
			var card = weighted[_random.Next(weighted.Count)];
			return Int(card["levels"][0], "unid");
		}

		static readonly string[] Rarities = { "COMMON", "RARE", "EPIC", "LEGENDARY" };

		static int RarityIndex(JsonNode card) { return Array.IndexOf(Rarities, (string)card["rarity"]); }

		/// <summary>A summon costs gold, or gems when the client says so.</summary>
		JsonObject Summon(Dictionary<string, string> form, Account account)
		{
			bool withGems = Param(form, "currency") == "gems";
			if (!Spend(account, withGems ? "GEMS" : "GOLD", withGems ? account.SummonGemsCost : account.SummonGoldCost))
				return Error(withGems ? "Not enough gems" : "Not enough gold");
			var card = GiveCard(account, RandomCardLevel());
			return WithPlayer(new JsonObject { ["ownedCard"] = OwnedCardJson(card) }, account);
		}

		OwnedCard Owned(Account account, int id)
		{
			return account.Collection.FirstOrDefault(c => c.Id == id);
		}

		int LevelUpCost(OwnedCard card, int levelNumber)
		{
			var costs = _constants[card.Blockchain ? "levelUpBlockchainCardCrystalsCost" : "levelUpCrystalsCost"].AsArray();
			return costs[Math.Min(levelNumber, costs.Count - 1)].GetValue<int>();
		}

		JsonObject LevelUp(Dictionary<string, string> form, Account account)
		{
			var owned = Owned(account, IntParam(form, "owned_card_id"));
			if (owned == null)
				return Error("Unknown card");
			var level = _cardLevelByUnid[owned.LevelUnid];
			var levels = level.Item1["levels"].AsArray();
			if (level.Item2 >= levels.Count)
				return Error("The card is at its maximum level");
			int cost = LevelUpCost(owned, level.Item2);
			if (account.Crystals < cost)
				return Error("Not enough crystals");
			account.Crystals -= cost;
			owned.LevelUnid = Int(levels[level.Item2], "unid");
			account.Add("upgrades", 1);
			return WithPlayer(new JsonObject { ["ownedCard"] = OwnedCardJson(owned) }, account);
		}

		/// <summary>
		/// Two copies of a card at its maximum level become its evolution, at level 1, in the team
		/// slot of one of them.
		/// </summary>
		JsonObject Fuse(Dictionary<string, string> form, Account account)
		{
			var owned = Owned(account, IntParam(form, "owned_card_id"));
			if (owned == null)
				return Error("Unknown card");
			var level = _cardLevelByUnid[owned.LevelUnid];
			var card = level.Item1;
			if (level.Item2 < card["levels"].AsArray().Count)
				return Error("The card is not at its maximum level");
			int evolution = Int(card, "evolutionTo");
			if (evolution == 0)
				return Error("The card can't evolve");
			var other = account.Collection.FirstOrDefault(c => c != owned && c.LevelUnid == owned.LevelUnid && !account.Deck.Contains(c.Id))
			            ?? account.Collection.FirstOrDefault(c => c != owned && c.LevelUnid == owned.LevelUnid);
			if (other == null)
				return Error("A second copy of the card is needed");
			account.Collection.Remove(owned);
			account.Collection.Remove(other);
			var fused = GiveCard(account, Int(_cardByUnid[evolution]["levels"][0], "unid"));
			// The fused card takes the second card's team slot, or the first one's.
			int slot = Array.IndexOf(account.Deck, other.Id) >= 0 ? Array.IndexOf(account.Deck, other.Id) : Array.IndexOf(account.Deck, owned.Id);
			for (int i = 0; i < account.Deck.Length; i++)
				if (account.Deck[i] == owned.Id || account.Deck[i] == other.Id)
					account.Deck[i] = 0;
			if (slot >= 0)
				account.Deck[slot] = fused.Id;
			account.Add("fusions", 1);
			return WithPlayer(new JsonObject
			{
				["ownedCard"] = OwnedCardJson(fused),
				["burntCards"] = new JsonArray(OwnedCardJson(owned), OwnedCardJson(other))
			}, account);
		}

		int CrystalsFor(OwnedCard owned)
		{
			var level = _cardLevelByUnid[owned.LevelUnid];
			int rarity = RarityIndex(level.Item1);
			JsonArray byLevel = owned.Blockchain
				? _constants["bcCrystallizeEarning"][rarity].AsArray()
				: _constants["crystallizeEarning"][Int(level.Item1, "evolutionRank") - 1][rarity].AsArray();
			return byLevel[Math.Min(level.Item2, byLevel.Count - 1)].GetValue<int>();
		}

		JsonObject Crystallize(Dictionary<string, string> form, Account account)
		{
			var cards = IdList(Param(form, "owned_card_ids")).Select(id => Owned(account, id)).ToList();
			if (cards.Any(c => c == null))
				return Error("Unknown card");
			if (cards.Any(c => account.Deck.Contains(c.Id)))
				return Error("Cards of the team can't be crystallized");
			int earned = cards.Sum(CrystalsFor);
			foreach (var c in cards)
				account.Collection.Remove(c);
			account.Crystals += earned;
			account.Add("crystallized", cards.Count);
			return WithPlayer(new JsonObject { ["crystalsEarned"] = earned }, account);
		}

		JsonObject SetDeck(Dictionary<string, string> form, Account account)
		{
			var ids = IdList(Param(form, "owned_card_ids"));
			if (ids.Length > account.Deck.Length || ids.Any(id => id != 0 && Owned(account, id) == null))
				return Error("Invalid team");
			account.Deck = ids.Concat(Enumerable.Repeat(0, account.Deck.Length - ids.Length)).ToArray();
			return new JsonObject();
		}

		JsonObject SetTutorialProgression(Dictionary<string, string> form, Account account)
		{
			var progression = JsonNode.Parse(Param(form, "tutorial_progression") ?? "null") as JsonObject;
			if (progression == null)
				return Error("Invalid tutorial progression");
			account.TutorialProgression = progression;
			return new JsonObject();
		}

		JsonObject Blockchainize(Dictionary<string, string> form, Account account)
		{
			var owned = Owned(account, IntParam(form, "owned_card_id"));
			if (owned == null)
				return Error("Unknown card");
			if (!account.WalletLinked)
				return Error("No wallet linked");
			if (owned.Blockchain)
				return Error("The card is already on the blockchain");
			int occurrence = Math.Min(account.Count("blockchainized"), _constants["blockchainizeCostPerOccurence"].AsArray().Count - 1);
			string resource = (string)_constants["blockchainizeResourcePerOccurence"][occurrence];
			int cost = _constants["blockchainizeCostPerOccurence"][occurrence].GetValue<int>();
			if (!Spend(account, resource, cost))
				return Error("Not enough " + resource.ToLowerInvariant());
			owned.Blockchain = true;
			account.Add("blockchainized", 1);
			return new JsonObject();
		}

		/// <summary>Whether the name is card_&lt;image id&gt;_small.jpg or card_&lt;image id&gt;_bigframeless.jpg for a card of the data set.</summary>
		public bool HasCardImage(string name)
		{
			var m = System.Text.RegularExpressions.Regex.Match(name, "^card_([0-9]+)_(small|bigframeless)\\.jpg$");
			return m.Success && _cardByUnid.Values.Any(c => Int(c, "weltalioId") == int.Parse(m.Groups[1].Value));
		}

		#endregion

		#region Map, levels and battles

		IEnumerable<JsonObject> MapLevels()
		{
			return _map["campaigns"].AsArray().SelectMany(c => c["stars"].AsArray()).SelectMany(s => s["levels"].AsArray()).Cast<JsonObject>();
		}

		JsonObject MinifiedMap()
		{
			var map = (JsonObject)_map.DeepClone();
			foreach (var level in map["campaigns"].AsArray().SelectMany(c => c["stars"].AsArray()).SelectMany(s => s["levels"].AsArray()))
				level.AsObject().Remove("waves");
			return map;
		}

		static int[] WavesGold(JsonNode level)
		{
			return level["waves"].AsArray().Select(w => Int(w, "goldReward")).ToArray();
		}

		/// <summary>
		/// Whether the player has reached the level, by the map's rule (MapUtility, MapFactory): a
		/// campaign opens once the first star of the one before is completed and, behind a
		/// roadblock, once enough stars are earned; in a campaign the levels are played in order,
		/// and completed ones again.
		/// </summary>
		bool Reached(Account account, int levelId)
		{
			if (account.CompletedLevels.Contains(levelId))
				return true;
			var campaigns = _map["campaigns"].AsArray();
			// The stars earned in order, up to the first one still to complete.
			int stars = 0;
			foreach (var campaign in campaigns)
			{
				int done = campaign["stars"].AsArray().TakeWhile(StarCompleted(account)).Count();
				stars += done;
				if (done == 0)
					break;
			}
			foreach (var campaign in campaigns)
			{
				bool firstStarDone = StarCompleted(account)(campaign["stars"][0]);
				if (!firstStarDone && Int(campaign, "requiredStarsCount") > stars)
					return false;
				var next = campaign["stars"].AsArray().SelectMany(star => star["levels"].AsArray()).FirstOrDefault(l => !account.CompletedLevels.Contains(Int(l, "id")));
				if (next != null && Int(next, "id") == levelId)
					return true;
				if (!firstStarDone)
					return false;
			}
			return false;
		}

		static Func<JsonNode, bool> StarCompleted(Account account)
		{
			return star => star["levels"].AsArray().All(l => account.CompletedLevels.Contains(Int(l, "id")));
		}

		JsonObject GetLevel(Dictionary<string, string> form, Account account)
		{
			JsonObject level;
			if (!_levelById.TryGetValue(IntParam(form, "level_id"), out level))
				return Error("Unknown level");
			return new JsonObject { ["level"] = level.DeepClone() };
		}

		/// <summary>
		/// Who the player may fight: the data set's opponents and the server's other accounts that
		/// have a team, never the player.
		/// </summary>
		List<JsonObject> Opponents(Account player)
		{
			var opponents = _world["pvpOpponents"].AsArray().Select(o => (JsonObject)o.DeepClone()).ToList();
			foreach (var other in Accounts.Values.Where(a => a != player))
			{
				var deck = other.Deck.Select(id => Owned(other, id)).Where(c => c != null).Select(c => (JsonNode)c.LevelUnid).ToArray();
				if (deck.Length > 0)
					opponents.Add(new JsonObject
					{
						["userId"] = other.PlayerId, ["name"] = other.Username, ["isLazy"] = other.Lazy, ["rank"] = AchievementLevel(other, "pvpExperienceAchievement"),
						["boost"] = 0, ["avatarImageName"] = string.Empty, ["goldReward"] = player.MpVictoryGoldReward, ["rules"] = new JsonArray(), ["deck"] = new JsonArray(deck)
					});
			}
			return opponents;
		}

		/// <summary>Some of the opponents, drawn at random.</summary>
		List<JsonObject> Draw(Account player, int count)
		{
			return Opponents(player).OrderBy(o => _random.Next()).Take(count).ToList();
		}

		JsonArray PvpOpponents(Account player)
		{
			var opponents = new JsonArray();
			foreach (var o in Draw(player, 3))
			{
				o.Remove("deck");
				opponents.Add(o);
			}
			return opponents;
		}

		/// <summary>A duel level: one wave for each card of the opponent's team.</summary>
		JsonObject PvpLevel(JsonNode opponent)
		{
			var waves = new JsonArray();
			var deck = opponent["deck"].AsArray().Select(n => n.GetValue<int>()).ToArray();
			for (int i = 0; i < deck.Length; i++)
			{
				var level = _cardLevelByUnid[deck[i]];
				var wave = new JsonObject
				{
					["enemies"] = new JsonArray(new JsonObject { ["card"] = Int(level.Item1, "unid"), ["level"] = level.Item2, ["position"] = new JsonObject { ["x"] = 0, ["y"] = 100 } }),
					["goldReward"] = 5
				};
				if (i == 0)
					wave["background"] = "Default";
				waves.Add(wave);
			}
			return new JsonObject { ["stamina"] = 0, ["goldReward"] = Int(opponent, "goldReward"), ["rules"] = opponent["rules"].DeepClone(), ["waves"] = waves };
		}

		JsonObject PvpOpponent(Account player, int userId)
		{
			return Opponents(player).FirstOrDefault(o => Int(o, "userId") == userId);
		}

		JsonObject GetPvpLevel(Dictionary<string, string> form, Account account)
		{
			var opponent = PvpOpponent(account, IntParam(form, "opponent_id"));
			if (opponent == null)
				return Error("Unknown opponent");
			return new JsonObject { ["level"] = PvpLevel(opponent) };
		}

		JsonObject MultiplayerOpponents(Account player)
		{
			var opponents = new JsonArray();
			foreach (var bot in Draw(player, 2))
			{
				var deck = new JsonArray();
				foreach (var levelUnid in bot["deck"].AsArray())
					deck.Add(new JsonObject { ["id"] = 800000 + deck.Count + 10 * Int(bot, "userId") % 1000, ["cardLevel"] = levelUnid.GetValue<int>() });
				opponents.Add(new JsonObject { ["username"] = (bool)bot["isLazy"] ? "(unregistered)" : (string)bot["name"], ["deck"] = deck });
			}
			return new JsonObject { ["multiplayerOpponents"] = opponents };
		}

		/// <summary>
		/// Campaign levels cost their stamina, once the player has reached them; a duel (-1) costs
		/// nothing; the infinity mode (-2) costs its own stamina. The token must come back with the
		/// waves and the end of the battle. The battle pays the gold of the level the client plays.
		/// </summary>
		JsonObject StartBattle(Dictionary<string, string> form, Account account)
		{
			int levelId = IntParam(form, "level_id");
			int stamina;
			var battle = new Battle { LevelId = levelId };
			if (levelId > 0)
			{
				JsonObject level;
				if (!_levelById.TryGetValue(levelId, out level))
					return Error("Unknown level");
				if (!Reached(account, levelId))
					return Error("Level not reached");
				stamina = Int(level, "stamina");
				battle.WaveGold = WavesGold(level);
				battle.Reward = Int(level, "goldReward");
			}
			else if (levelId == -2)
			{
				// The waves the client generates from the settings: after the last one, they start
				// again from the repeated one.
				var infinity = _world["infinity"];
				var settings = infinity["waves"].AsArray();
				int repeat = Int(infinity, "repeatStartWaveNum") - 1;
				battle.WaveGold = new int[Int(infinity, "wavesCount")];
				for (int i = 0, w = 0; i < battle.WaveGold.Length; i++, w = w + 1 < settings.Count ? w + 1 : repeat)
					battle.WaveGold[i] = Int(settings[w], "goldReward");
				stamina = Int(infinity, "staminaCost");
				battle.Reward = Int(infinity, "goldReward");
			}
			else if (levelId == -1)
			{
				// A duel against an opponent of the list, or a raid, which spends a scout.
				stamina = 0;
				battle.Opponent = PvpOpponent(account, IntParam(form, "opponent_id"));
				if (battle.Opponent != null)
				{
					var level = PvpLevel(battle.Opponent);
					battle.WaveGold = WavesGold(level);
					battle.Reward = Int(level, "goldReward");
				}
				else
				{
					// The client's own raid level (LevelGeneratorParameters): its last wave pays
					// the player's multiplayer reward.
					battle.WaveGold = new[] { 0, 0, account.MpVictoryGoldReward };
					RefillStamina(account);
					if (account.Scouts < 1)
						return Error("No scout left");
					if (account.Scouts >= account.MaxScouts)
						account.ScoutsTime = DateTime.UtcNow;
					account.Scouts--;
				}
			}
			else
			{
				return Error("Unknown level");
			}
			RefillStamina(account);
			if (account.Stamina < stamina)
				return Error("Not enough stamina");
			if (account.Stamina >= account.MaxStamina)
				account.StaminaTime = DateTime.UtcNow;
			account.Stamina -= stamina;
			int token;
			do
			{
				token = _random.Next(1, int.MaxValue);
			}
			while (account.Battles.ContainsKey(token));
			account.Battles[token] = battle;
			return new JsonObject { ["levelToken"] = token };
		}

		/// <summary>
		/// Reverses the client's ServerConnection.EncodePlayData: each character was multiplied and
		/// shifted by values drawn from the level token, on two bytes.
		/// </summary>
		public static string DecodePlayData(string playData, int levelToken)
		{
			byte[] data = Convert.FromBase64String(playData);
			var text = new StringBuilder();
			for (int i = 0; i < data.Length / 2; i++)
			{
				int encoded = data[2 * i] | (data[2 * i + 1] << 8);
				int multiplier = (levelToken * (137 * i + 426)) & 32767;
				int xorArg = (levelToken * (465 * i + 916)) & 127;
				if (xorArg == 0)
					xorArg = 1;
				int value = (encoded - multiplier) & 0xFFFF;
				if (value % xorArg != 0)
					throw new FormatException("Invalid play data");
				text.Append((char)(value / xorArg));
			}
			return text.ToString();
		}

		JsonObject PlayData(Dictionary<string, string> form, Account account, out Battle battle, out int token)
		{
			token = IntParam(form, "level_token");
			if (!account.Battles.TryGetValue(token, out battle))
				return null;
			try
			{
				return JsonNode.Parse(DecodePlayData(Param(form, "play_data") ?? string.Empty, token)) as JsonObject;
			}
			catch (Exception e) when (e is FormatException || e is JsonException)
			{
				return null;
			}
		}

		JsonObject CompleteWave(Dictionary<string, string> form, Account account)
		{
			Battle battle;
			int token;
			var playData = PlayData(form, account, out battle, out token);
			if (playData == null)
				return Error("Invalid battle");
			int wave = Int(playData, "wave");
			if (wave == battle.WavesCompleted + 1 && wave <= battle.Waves)
			{
				battle.WavesCompleted = wave;
				battle.Gold += battle.WaveGold[wave - 1];
			}
			return new JsonObject();
		}

		/// <summary>
		/// A victory needs every wave completed; it pays the waves' and the level's gold, marks the
		/// level completed, and gives the star's card when the star is completed. A duel won or
		/// lost moves the duel points.
		/// </summary>
		JsonObject EndBattle(Dictionary<string, string> form, Account account)
		{
			Battle battle;
			int token;
			var playData = PlayData(form, account, out battle, out token);
			if (playData == null)
				return Error("Invalid battle");
			account.Battles.Remove(token);
			bool victory = Int(playData, "defeat") == 0 && battle.WavesCompleted == battle.Waves;
			account.Add("kills", Int(playData, "kills"));
			account.Gold += battle.Gold;
			if (battle.Opponent != null)
				account.Add("pvpPoints", victory ? PvpPointsPerDuel : -Math.Min(PvpPointsPerDuel, account.Count("pvpPoints")));
			if (victory)
			{
				account.Add("victories", 1);
				account.Gold += battle.Reward;
				if (battle.LevelId > 0 && !account.CompletedLevels.Contains(battle.LevelId))
				{
					account.CompletedLevels.Add(battle.LevelId);
					account.Add("newLevels", 1);
					GiveStarReward(account, battle.LevelId);
				}
			}
			return WithPlayer(new JsonObject(), account);
		}

		void GiveStarReward(Account account, int levelId)
		{
			foreach (var star in _map["campaigns"].AsArray().SelectMany(c => c["stars"].AsArray()))
			{
				var ids = star["levels"].AsArray().Select(l => Int(l, "id")).ToList();
				if (ids.Contains(levelId) && ids.All(account.CompletedLevels.Contains))
				{
					int card = Int(star, "cardReward");
					if (card > 0)
						GiveCard(account, Int(_cardByUnid[card]["levels"][0], "unid"));
					account.Add("stars", 1);
				}
			}
		}

		#endregion

		#region Texts

		JsonObject GetTexts(Dictionary<string, string> form, Account account)
		{
			var texts = (JsonObject)_texts["English"].DeepClone();
			var language = _texts[Param(form, "language") ?? "English"] as JsonObject;
			if (language != null)
				foreach (var kv in language)
					texts[kv.Key] = kv.Value.DeepClone();
			return new JsonObject { ["allLocalisedText"] = texts };
		}

		#endregion

		#region Resources, rewards and shop

		bool Spend(Account account, string currency, int cost)
		{
			switch (currency.ToUpperInvariant())
			{
				case "GOLD": return Take(ref account.Gold, cost);
				case "GEMS": return Take(ref account.Gems, cost);
				case "CRYSTALS": return Take(ref account.Crystals, cost);
				case "STAMINA": return Take(ref account.Stamina, cost);
				default: return cost == 0;
			}
		}

		static bool Take(ref int amount, int cost)
		{
			if (amount < cost)
				return false;
			amount -= cost;
			return true;
		}

		/// <summary>
		/// Credits a reward of the given type and returns what the client is shown of it. Cards are
		/// drawn at random, unless the card's level is given.
		/// </summary>
		IEnumerable<JsonObject> Grant(Account account, string type, int quantity, int cardLevel = 0)
		{
			switch (type)
			{
				case "GOLD":
					account.Gold += quantity;
					break;
				case "GEMS":
					account.Gems += quantity;
					break;
				case "CRYSTALS":
					account.Crystals += quantity;
					break;
				case "STAMINA":
					account.Stamina += quantity;
					break;
				case "REFILL_STAMINA":
					account.Stamina = Math.Max(account.Stamina, account.MaxStamina);
					break;
				case "CARD":
					for (int i = 0; i < quantity; i++)
					{
						var card = GiveCard(account, cardLevel > 0 ? cardLevel : RandomCardLevel());
						var level = _cardLevelByUnid[card.LevelUnid];
						yield return new JsonObject { ["type"] = "CARD", ["value"] = card.LevelUnid, ["ownedCardId"] = card.Id, ["card_type"] = (string)level.Item1["rarity"] };
					}
					yield break;
			}
			yield return new JsonObject { ["type"] = type, ["value"] = quantity };
		}

		JsonObject Offer(string name)
		{
			return _shop["offers"].AsArray().Cast<JsonObject>().FirstOrDefault(o => (string)o["name"] == name);
		}

		JsonArray GrantOffer(Account account, JsonObject offer)
		{
			var rewards = new JsonArray();
			foreach (var gain in offer["gains"].AsArray())
				foreach (var reward in Grant(account, (string)gain["type"], Int(gain, "quantity"), Int(gain, "cardLevel")).ToList())
					rewards.Add(reward);
			return rewards;
		}

		/// <summary>Whether the store confirmed a receipt for this product that has not been used yet.</summary>
		bool ValidReceipt(Account account, string receipt, JsonObject offer)
		{
			try
			{
				var r = JsonNode.Parse(receipt ?? "null") as JsonObject;
				string transaction = r == null ? null : (string)r["TransactionID"];
				if (!StoreConfirmsReceiptsForTests || transaction == null || !((string)r["Payload"] ?? string.Empty).EndsWith("." + (string)offer["inAppPurchaseIdentifierSuffix"]))
					return false;
				if (account.Count("receipt:" + transaction) > 0)
					return false;
				account.Add("receipt:" + transaction, 1);
				return true;
			}
			catch (JsonException)
			{
				return false;
			}
		}

		JsonObject ShopPurchase(Dictionary<string, string> form, Account account)
		{
			var offer = Offer(Param(form, "shop_item"));
			if (offer == null)
				return new JsonObject { ["message"] = "failure", ["reason"] = "UnknownOfferException" };
			if ((string)offer["offerType"] == "APP_PURCHASE")
			{
				if (!ValidReceipt(account, Param(form, "receipt"), offer))
					return new JsonObject { ["message"] = "failure", ["reason"] = "InvalidReceiptException" };
			}
			else if (!Spend(account, (string)offer["currency"] ?? "NONE", Int(offer, "cost")))
			{
				return new JsonObject { ["message"] = "failure", ["reason"] = "NotEnoughResourceException" };
			}
			return WithPlayer(new JsonObject { ["message"] = "success", ["rewards"] = GrantOffer(account, offer) }, account);
		}

		JsonObject ValidateGemsPurchase(Dictionary<string, string> form, Account account)
		{
			var offer = _shop["offers"].AsArray().Cast<JsonObject>().FirstOrDefault(o => (string)o["offerType"] == "APP_PURCHASE" && ValidReceipt(account, Param(form, "receipt"), o));
			if (offer == null)
				return Error("Invalid receipt");
			int gems = offer["gains"].AsArray().Where(g => (string)g["type"] == "GEMS").Sum(g => Int(g, "quantity"));
			return new JsonObject { ["purchasedGems"] = gems };
		}

		JsonObject ViewedAd(Dictionary<string, string> form, Account account)
		{
			account.Add("ads:" + Param(form, "ad_user_action"), 1);
			// An offer the player answered is not made again.
			if (new[] { "Viewed", "Canceled", "Refused" }.Contains(Param(form, "ad_user_action")))
				account.DisplayAd = false;
			var rewards = Param(form, "ad_user_action") == "Viewed" ? GrantOffer(account, Offer("Ad Reward")) : new JsonArray();
			return WithPlayer(new JsonObject { ["rewards"] = rewards }, account);
		}

		JsonObject ConsumeNotification(Dictionary<string, string> form, Account account)
		{
			int id = IntParam(form, "notification_id");
			var notification = account.Notifications.FirstOrDefault(n => Int(n, "id") == id);
			if (notification == null)
				return Error("Unknown notification");
			account.Notifications.Remove(notification);
			if (notification["rewards"] != null)
				foreach (var reward in notification["rewards"].AsArray())
					Grant(account, (string)reward["type"], Int(reward, "value")).ToList();
			return WithPlayer(new JsonObject(), account);
		}

		JsonObject GetWalletMessage(Dictionary<string, string> form, Account account)
		{
			account.WalletMessage = "Link this wallet to player " + account.PlayerId + " (" + Convert.ToHexString(RandomNumberGenerator.GetBytes(4)) + ")";
			return new JsonObject { ["messageToSign"] = account.WalletMessage };
		}

		JsonObject LinkWallet(Dictionary<string, string> form, Account account)
		{
			if (account.WalletMessage == null)
				return Error("No message to sign was asked for");
			if (string.IsNullOrEmpty(Param(form, "wallet_address")) || string.IsNullOrEmpty(Param(form, "signed_message")))
				return Error("Missing wallet address or signature");
			account.WalletLinked = true;
			account.WalletMessage = null;
			return new JsonObject();
		}

		JsonObject AttributionChanged(Dictionary<string, string> form, Account account)
		{
			var attribution = new JsonObject();
			foreach (var kv in form.Where(kv => kv.Key.StartsWith("adjust_")))
				attribution[kv.Key] = kv.Value;
			account.Attribution = attribution;
			return new JsonObject();
		}

		#endregion

		#region Achievements and quests

		/// <summary>The duel points a duel won brings, and a duel lost takes.</summary>
		const int PvpPointsPerDuel = 10;

		static readonly string[] ClaimableAchievements =
		{
			"questsAchievement", "crystallizeAchievement", "fusionAchievement", "lairAchievement", "mountainMinersAchievement",
			"completeFirstTwoLevelsAchievement", "completeFirstFourLevelsAchievement", "upgradeCardAchievement"
		};

		int AchievementPoints(Account account, string achievement)
		{
			switch (achievement)
			{
				case "experienceAchievement": return account.Count("victories") * 10;
				case "pvpExperienceAchievement": return account.Count("pvpPoints");
				case "questsAchievement": return account.Count("questsClaimed");
				case "crystallizeAchievement": return account.Count("crystallized");
				case "fusionAchievement": return account.Count("fusions");
				case "mountainMinersAchievement": return account.Count("stars");
				case "completeFirstTwoLevelsAchievement":
				case "completeFirstFourLevelsAchievement": return account.CompletedLevels.Count;
				case "upgradeCardAchievement": return account.Count("upgrades");
				default: return 0;
			}
		}

		static int AchievementStep(string achievement)
		{
			switch (achievement)
			{
				case "experienceAchievement":
				case "pvpExperienceAchievement": return 50;
				case "completeFirstTwoLevelsAchievement": return 2;
				case "completeFirstFourLevelsAchievement": return 4;
				case "crystallizeAchievement": return 10;
				default: return 1;
			}
		}

		/// <summary>The starter achievements have one level; the others ten.</summary>
		static int AchievementLevelMax(string achievement)
		{
			return achievement.StartsWith("completeFirst") || achievement == "upgradeCardAchievement" ? 1 : 10;
		}

		/// <summary>An achievement's level rises each time its points pass another step, up to its last.</summary>
		int AchievementLevel(Account account, string achievement)
		{
			return Math.Min(AchievementPoints(account, achievement) / AchievementStep(achievement), AchievementLevelMax(achievement));
		}

		static int Claimed(Account account, string achievement)
		{
			int claimed;
			account.ClaimedLevels.TryGetValue(achievement, out claimed);
			return claimed;
		}

		/// <summary>Each level of an achievement gives gold, to claim; the last level has nothing after it.</summary>
		JsonObject AchievementProgress(Account account, string achievement, bool claimable)
		{
			int step = AchievementStep(achievement);
			int level = AchievementLevel(account, achievement);
			bool last = claimable && level == AchievementLevelMax(achievement);
			int claimed = Claimed(account, achievement);
			var progress = new JsonObject
			{
				["level"] = level,
				["points"] = AchievementPoints(account, achievement),
				["currentLimit"] = (last ? level : level + 1) * step,
				["previousLimit"] = level * step,
				["lastLevelClaimed"] = claimed,
				["nextRewards"] = new JsonArray(achievement == "pvpExperienceAchievement" ? _world["pvpRankReward"].DeepClone() : new JsonObject { ["type"] = "GOLD", ["value"] = 100 * (level + 1) })
			};
			if (claimable)
			{
				progress["levelMax"] = AchievementLevelMax(achievement);
				if (claimed < level)
					progress["pendingRewards"] = new JsonArray(Enumerable.Range(claimed, level - claimed).Select(l => (JsonNode)new JsonObject
					{
						["achievement"] = achievement,
						["levelPassed"] = l + 1,
						["rewards"] = new JsonArray(new JsonObject { ["type"] = "GOLD", ["value"] = 100 * (l + 1) })
					}).ToArray());
			}
			return progress;
		}

		JsonObject QuestStatus(Account account, JsonNode quest)
		{
			string name = (string)quest["name"];
			int limit = Int(quest, "limit");
			int points;
			switch ((string)quest["objective"])
			{
				case "COMPLETE_NEW_LEVELS": points = account.Count("newLevels"); break;
				case "DESTROY_ENEMIES": points = account.Count("kills"); break;
				case "ELEMENTAL_AFFINITY": points = account.Count("victories"); break;
				default: points = 0; break;
			}
			points = Math.Max(0, points - account.Count("questBase:" + name));
			return new JsonObject
			{
				["name"] = name,
				["objective"] = quest["objective"].DeepClone(),
				["next_reward"] = quest["reward"].DeepClone(),
				["points"] = Math.Min(points, limit),
				["currentLimit"] = limit,
				["claimable"] = points >= limit
			};
		}

		JsonObject AchievementsStatus(Account account)
		{
			var status = new JsonObject
			{
				["experienceAchievement"] = AchievementProgress(account, "experienceAchievement", false),
				["pvpExperienceAchievement"] = AchievementProgress(account, "pvpExperienceAchievement", false)
			};
			foreach (var a in ClaimableAchievements)
				status[a] = AchievementProgress(account, a, true);
			return new JsonObject
			{
				["achievementsStatus"] = status,
				["questsStatus"] = new JsonArray(_world["quests"].AsArray().Select(q => (JsonNode)QuestStatus(account, q)).ToArray())
			};
		}

		JsonObject ClaimAchievement(Dictionary<string, string> form, Account account)
		{
			string achievement = Param(form, "achievement");
			if (!ClaimableAchievements.Contains(achievement))
				return Error("Unknown achievement");
			int level = AchievementLevel(account, achievement);
			int claimed = Claimed(account, achievement);
			if (claimed >= level)
				return Error("Nothing to claim");
			// One level at a time, as its pending reward.
			var rewards = new JsonArray(Grant(account, "GOLD", 100 * (claimed + 1)).Select(r => (JsonNode)r).ToArray());
			account.ClaimedLevels[achievement] = claimed + 1;
			return WithPlayer(new JsonObject { ["receivedRewards"] = rewards }, account);
		}

		JsonObject ClaimQuest(Dictionary<string, string> form, Account account)
		{
			var quest = _world["quests"].AsArray().FirstOrDefault(q => (string)q["name"] == Param(form, "quest"));
			if (quest == null)
				return Error("Unknown quest");
			var status = QuestStatus(account, quest);
			if (!(bool)status["claimable"])
				return Error("The quest is not completed");
			var reward = quest["reward"];
			var rewards = new JsonArray(Grant(account, (string)reward["type"], Int(reward, "value")).Select(r => (JsonNode)r).ToArray());
			account.Add("questBase:" + (string)quest["name"], Int(quest, "limit"));
			account.Add("questsClaimed", 1);
			return WithPlayer(new JsonObject { ["receivedRewards"] = rewards }, account);
		}

		#endregion
	}
}
