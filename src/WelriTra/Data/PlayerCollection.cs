/*
 * Tracks every card the player owns and splits them into a four-slot team and the rest. The
 * private Update rebuilds all state from a card sequence and a deck list; each changing method
 * builds a new card list or team array and passes it to Update, which replaces all four properties
 * together. Team slots keep their positions and may be null, and a deck entry only lands in the
 * team when a card with the same InstanceId is in the card list. The exposed collections are
 * read-only wrappers that are replaced, not edited, on each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tools;
using UnityEngine;

namespace WelriTra.Data
{
    /// <summary>
    /// Collection of the one owns and his team
    /// </summary>
    public class PlayerCollection
    {
        #region Fields & Properties

        /// <summary>
        /// All cards
        /// </summary>
        public ReadOnlyCollection<PlayerCardLevel> Cards { get; private set; }
        /// <summary>
        /// Cards minus those placed in the team, in the original card order.
        /// </summary>
        public ReadOnlyCollection<PlayerCardLevel> CardsNotInTeam { get; private set; }

        /// <summary>
        /// Always four slots after Update, with null for empty ones; slot index i is team position
        /// i + 1.
        /// </summary>
        public ReadOnlyCollection<PlayerCardLevel> TeamCards { get; private set; }

        /// <summary>
        /// Number of non-null team slots, from 0 to 4.
        /// </summary>
        public int TeamCardsCount { get; private set; }

        #endregion Fields & Properties

        #region Constructors & destructor

        public PlayerCollection(IEnumerable<PlayerCardLevel> cards, PlayerCardLevel[] deck)
        {
            if (cards == null)
            {
                throw new ArgumentNullException("cards");
            }
            if (deck == null)
            {
                throw new ArgumentNullException("deck");
            }

            // Update reads only the first four deck entries, so a longer deck is cut short.
            Update(cards, deck);
        }

        #endregion Constructors & destructor

        #region Methods

        public bool IsSameAs(PlayerCollection otherCollection)
        {
            bool result = false;
            if(otherCollection != null)
            {
                // Order matters and items compare by InstanceId, so the same cards in another
                // order don't count as the same collection.
                result = Cards.SequenceEqual(otherCollection.Cards);
            }
            return result;
        }

        public void RemoveCards(IEnumerable<PlayerCardLevel> playerCardLevels)
        {
            // Passing TeamCards as the deck keeps slot positions; a removed team card finds no
            // match in Update and its slot becomes null.
            if(playerCardLevels != null)
                Update(Cards.Except(playerCardLevels), TeamCards);
        }

        public void AddCard(PlayerCardLevel playerCardLevel)
        {
            if (playerCardLevel != null)
            {
                List<PlayerCardLevel> newCards = new List<PlayerCardLevel>(Cards);

                // Contains compares by InstanceId, so a card whose id is already present is
                // refused even if its level differs.
                if(Cards.Contains(playerCardLevel))
                {
                    Debug.LogWarning("Trying to add an already existing card. Returning to avoid double cards.");
                    return;
                }

                int sameInstanceIdCount = Cards.Where(c => c.InstanceId == playerCardLevel.InstanceId).Count();
                if (sameInstanceIdCount > 0)
                {
                    Debug.LogWarning("Trying to add a card that has the same InstanceId as one in the team already. Returning to avoid double cards.");
                    return;
                }

                newCards.Add(playerCardLevel);
                Update(newCards, TeamCards);
            }
        }

        /// <summary>
        /// To use when somebody need to update a PlayerCardLevel.
        /// 
        /// PlayedCardLevel have no setter by purpose.
        /// </summary>
        public void UpdateCard(PlayerCardLevel oldPlayerCardLevel, PlayerCardLevel newPlayerCardLevel)
        {
            // Null arguments are ignored without a log.
            if (oldPlayerCardLevel == null || newPlayerCardLevel == null)
            {
                return;
            }

            // A change of blockchain ownership is only logged; the update still goes ahead.
            if(oldPlayerCardLevel.IsBlockchainOwned != newPlayerCardLevel.IsBlockchainOwned)
            {
                Debug.LogWarning("Updating a card ");
            }

            // Only the same card may be replaced, such as id 12 moving to a new level; a different
            // id is refused.
            if (oldPlayerCardLevel.InstanceId != newPlayerCardLevel.InstanceId)
            {
                Debug.LogError("Can't update to a different card. Cards:{0} - Cards:{0} - Cards:{0}");
                return;
            }
            
            List<PlayerCardLevel> newCards = new List<PlayerCardLevel>(Cards);
            // IndexOf matches by InstanceId, so oldPlayerCardLevel need not be the stored object.
            int oldPlayerCardLevelIndex = newCards.IndexOf(oldPlayerCardLevel);
            
            if (oldPlayerCardLevelIndex < 0)
            {
                Debug.LogError("Can't update card " + oldPlayerCardLevel);
                return;
            }
            newCards[oldPlayerCardLevelIndex] = newPlayerCardLevel;
            // Because Update takes team entries from the card list, the new object also replaces
            // the old one in its team slot.
            Update(newCards, TeamCards);
        }

        public void SetCardInTeam(PlayerCardLevel playerCardLevel, int teamPosition)
        {
            // teamPosition is 1-based, from 1 to 4; null cards and positions outside that range
            // are ignored.
            if (playerCardLevel != null && teamPosition > 0 && teamPosition <= TeamCards.Count)
            {
                PlayerCardLevel[] newTeamCards = TeamCards.ToArray();
                int newPosition = teamPosition - 1;
                // Example: a card at index 2 moved to position 1 clears index 2 and overwrites
                // index 0; the card that was at index 0 leaves the team and returns to
                // CardsNotInTeam.
                int oldPosition = Array.IndexOf(newTeamCards, playerCardLevel);
                if (newPosition != oldPosition) // no Update if deck position is the same
                {
                    if (oldPosition >= 0)
                    {
                        // card is moved to a new position already occupied or not

                        // deleting the card at the old position
                        newTeamCards[oldPosition] = null;
                    }

                    // Putting the card at the new position (will overwrite existing card at this position)
                    newTeamCards[newPosition] = playerCardLevel;
                    // A card that isn't in Cards finds no match in Update, so its slot ends up
                    // null.
                    Update(Cards, newTeamCards);
                }
            }
        }

        public int GetTeamPosition(PlayerCardLevel playerCardLevel)
        {
            // Gives 1 to 4, or 0 when the card isn't in the team, since IndexOf then returns -1.
            return  1 + TeamCards.IndexOf(playerCardLevel);
        }

        private void Update(IEnumerable<PlayerCardLevel> cards, IList<PlayerCardLevel> deck)
        {
            // Working copy; team members are taken out of it, leaving the non-team cards.
            List<PlayerCardLevel> otherCards = new List<PlayerCardLevel>(cards);
            PlayerCardLevel[] team = new PlayerCardLevel[4];
            for (int i = 0; i < Mathf.Min(4, deck.Count); ++i)
            {
                PlayerCardLevel teamCard = deck[i];
                if (teamCard != null)
                {
                    // Each match is removed from the working copy, so one card can't fill two
                    // slots; the slot holds the card-list object, not the deck's.
                    int index = otherCards.IndexOf(teamCard);
                    if (index >= 0)
                    {
                        team[i] = otherCards[index];
                        otherCards.RemoveAt(index);
                    }
                }
            }
            TeamCards = Array.AsReadOnly(team);
            // Cards keeps every card, team members included, in input order.
            Cards = Array.AsReadOnly(cards.ToArray());
            CardsNotInTeam = otherCards.AsReadOnly();
            TeamCardsCount = team.Count(c => c != null);
        }

        #endregion Methods
    }
}
