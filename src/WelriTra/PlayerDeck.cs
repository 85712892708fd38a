/*
 * Holds the player's side of a fight: Player exposes the hit zone, loot targets and death state,
 * and raises OnHit when total team health drops between frames. PlayerDeck fills its child
 * Character objects from the team's card levels on Start and advances the active character on each
 * new game turn, skipping dead ones. It also works out team speed under either the new or the old
 * speed rule and sets HasFinishedLoading once the character images have arrived. Player depends on
 * the PlayerDeck found among its children in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using WelriTra.Data;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class Player : MonoBehaviour
    {
        [SerializeField]
        private Transform _hitZone;

        [SerializeField]
        private Transform _goldLootRecipient;

        [SerializeField]
        private Transform _crystalsLootRecipient;

        public PlayerDeck Deck { get; private set; }

        /// <summary>
        /// True also when the deck built no characters, since All over an empty collection is true;
        /// false only before Characters is set.
        /// </summary>
        public bool IsDead { get { return Deck.AllDead; } }
        public float HitZoneY { get { return _hitZone.transform.position.y; } }
        public Transform GoldLootRecipient { get { return _goldLootRecipient; } }
        public Transform CrystalsLootRecipient { get { return _crystalsLootRecipient; } }

        public UnityEngine.Events.UnityEvent OnHit = new UnityEngine.Events.UnityEvent();

        public bool IsHitZone(Transform transf)
        {
            return transf == _hitZone;
        }

        void Awake()
        {
            Deck = GetComponentInChildren<PlayerDeck>();
        }

        void Start()
        {
        }

        /// <summary>
        /// Starts at 0, so the first frame never fires OnHit.
        /// </summary>
        private int _lastHealth = 0;
        /// <summary>
        /// Fires OnHit whenever cumulated health is lower than on the previous frame, e.g. 30 then
        /// 25; healing or equal health fires nothing.
        /// </summary>
        public void LateUpdate()
        {
            int currentHealth = Deck.CumulatedHealth;
            if (_lastHealth > currentHealth && OnHit != null)
            {
                OnHit.Invoke();
            }
            _lastHealth = currentHealth;
        }
    }

    public class PlayerDeck : MonoBehaviour, IResourceLoader
    {
        [SerializeField]
        private int _spacing = 110;

        /// <summary>
        /// Index into Characters, not into the deck's child transforms; -1 after Refresh means no
        /// character is active yet.
        /// </summary>
        private int _activeCharacterIndex;
        private int _initialTeamSpeed;
        private int _totalCardSpeed;

        public bool HasFinishedLoading { get; private set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Character> Characters { get; private set; }

        public Character ActiveCharacter
        {
            get
            {
                // Null before Refresh and until the first new turn moves the index off -1.
                return Characters == null ||
                    _activeCharacterIndex < 0 ||
                    _activeCharacterIndex >= Characters.Count ?
                    null : Characters[_activeCharacterIndex];
            }
        }

        public int CumulatedHealth
        {
            get { return Characters == null ? 0 : Characters.Sum(c => c.Health); }
        }

        public bool AllDead
        {
            get { return Characters == null ? false : Characters.All(c => c.IsDead); }
        }

        /// <summary>
        /// New rule: sum of card speeds minus the speeds of dead characters, e.g. 5+3+4 with the 3
        /// dead gives 9. Old rule: the total clamped to MaxTeamSpeed, minus a fixed penalty per
        /// dead character, e.g. 12 with penalty 2 and two dead gives 8. Both are floored at 0.
        /// </summary>
        public int TeamSpeed
        {
            get
            {
                if (GameSettings.GameConstants.UseNewSpeedSystem == true)
                {
                    if (Characters == null)
                        return 0;

                    int deadCharSpeeds = 0;
                    foreach (Character c in Characters)
                    {
                        if (c.IsDead)
                            deadCharSpeeds += c.CardLevel.Speed;
                    }

                    return Mathf.Max(0, _totalCardSpeed - deadCharSpeeds);
                }

                else
                {
                    return Characters == null ? 0 : Mathf.Max(0, _initialTeamSpeed - GameSettings.GameConstants.DeadCharactersSpeedPenalty * Characters.Count(c => c.IsDead));
                }


            }
        }

        /// <summary>
        /// Steps the index forward through RepeatIndex until a living character is found, trying at
        /// most once per character; if every character is dead, the loop ends on a dead one.
        /// </summary>
        private void OnNewTurn()
        {
            if (Characters != null && Characters.Count > 0)
            {
                int nbTriesLeft = Characters.Count; // Avoid infinite looping if all dead. Shouldn't happen
                do
                {
                    _activeCharacterIndex = Characters.RepeatIndex(_activeCharacterIndex + 1);
                    nbTriesLeft--;
                }
                while (ActiveCharacter.IsDead && nbTriesLeft > 0);
            }
        }

        /// <summary>
        /// Pairs team slot i with child i of the deck transform; invalid or unresolved slots
        /// deactivate that child, so Characters can be shorter than the team and its indices can
        /// differ from child indices.
        /// </summary>
        private void Refresh()
        {
            if (this != null && ServerConnection.HasGameCards)
            {
                IList<PlayerCardLevel> teamCards;
                if (ServerConnection.IsLoggedIn)
                {
                    teamCards = ServerConnection.PlayerCollection.TeamCards;
                }
                else
                {
                    // Without a login, a temporary team is built from the level editor deck using
                    // the first level of each listed card; First throws if an id is not among the
                    // game cards.
                    teamCards = GameConstants.LevelEditorDeck
                        .Select(id => ServerConnection.GameCards.First(c => c.WeltalioId == id).Levels[0].Unid)
                        .Select(unid => PlayerCardLevel.CreateTemporary(unid, false))
                        .ToArray();
                }

                var newCharacters = new List<Character>();
                for (int i = 0; i < teamCards.Count; ++i)
                {
                    var character = transform.GetChild(i).GetComponent<Character>();
                    if (character == null)
                    {
                        Debug.LogErrorFormat("Couldn't find character #{0} component in deck.", i + 1);
                    }

                    PlayerCardLevel playerCardLevel = teamCards[i];
                    if (playerCardLevel == null || !playerCardLevel.IsValid)
                    {
                        character.gameObject.SetActive(false);
                        continue;
                    }

                    CardLevel cardLevel = playerCardLevel.CardLevel;
                    if (cardLevel == null)
                    {
                        Debug.LogError("Couldn't find card " + playerCardLevel);
                        character.gameObject.SetActive(false);
                        continue;
                    }

                    character.gameObject.SetActive(true);
                    character.name = name;
                    character.transform.SetParent(transform);
                    character.name = "Character #" + i + " - " + cardLevel.Card.Name;
                    character.Initialize(playerCardLevel);
                    newCharacters.Add(character);

                    Debug.Log("Player has " + cardLevel +
                        " health=" + cardLevel.Health +
                        ", attack=" + cardLevel.Attack +
                        ", speed=" + cardLevel.Speed);
                }

                // HasFinishedLoading turns true once the counter reports every character image
                // fetched, or through RunCallbackIfEmpty when none was requested.
                var texCounter = new TextureCounterHelper(() => { HasFinishedLoading = true; });
                foreach (Character character in newCharacters)
                {
                    Character localCharacter = character;
                    CardImageFetcher.FetchCardImage(
                        localCharacter.CardLevel.Card,
                        CardImageSize.Small,
                        texCounter.GetTextureCallbackFunc(tex =>
                        {
                            CardRendererHelper.SetSprite(localCharacter, tex);
                        }));
                }

                Characters = newCharacters.AsReadOnly();

                // Speeds are computed only after Characters is assigned, from the characters that
                // were actually kept.
                _totalCardSpeed = Characters.Sum(c => c.CardLevel.Speed);
                _initialTeamSpeed = Mathf.Clamp(_totalCardSpeed, 0, GameSettings.GameConstants.MaxTeamSpeed);
                _activeCharacterIndex = -1;

                texCounter.RunCallbackIfEmpty();
            }
        }

        void Start()
        {
            if (transform.localPosition.z != -1f)
            {
                Debug.LogError(name + " Z is not -1");
            }
            // The turn listener is added before Refresh, and each new turn then advances
            // ActiveCharacter.
            UnityEventHelpers.SafeCreate(ref Game.Instance.NewTurn).AddListener(OnNewTurn);
            Refresh();
        }
    }
}
