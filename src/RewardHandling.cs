/*
 * Turns an array of rewards into popups and player-state changes, grouped by reward type.
 * Blockchain cards produce a localized notice. Resources are shown and credited, and cards are
 * added to the player collection and shown in the summon popup. The remaining types are listed in
 * the currency reward popup, and a final pass sets max stamina from any MaxStamina reward. If
 * PopupDisplayer.Instance is missing, nothing is shown or granted.
 */
using WelriTra;
using WelriTra.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class RewardHandling {

	public static void HandleRewards(Reward[] rewards, bool playerHasLinkedWallet = false) {
        if (PopupDisplayer.Instance == null) {
            Debug.LogError("PopupDisplayer instance not found (reward handling)");
            return;
        }

        // Show blockchain card rewards
        Reward[] bchainCardRewards = rewards.Where(r => r.Type == RewardType.BlockchainCard).ToArray();
        // The notice depends only on whether a wallet is linked, not on how many blockchain
        // rewards there are.
        if (bchainCardRewards.Length > 0) {
            ShowBlockchainRewards(bchainCardRewards, playerHasLinkedWallet);
        }

        // Show resources
        Reward[] resourcesRewards = rewards.Where(r => r.Type == RewardType.Resource).ToArray();
        if(resourcesRewards.Length > 0) {
            ShowResourcesRewards(resourcesRewards);
            // Crediting goes through ServerConnection.PlayerInfo directly, so it must already be
            // set at this point.
            GiveResourceRewards(resourcesRewards);
        }
        
        // Show cards
        IEnumerable<Reward> cardRewards = rewards.Where(r => r.Type == RewardType.Card);
        if(cardRewards.Count() > 0) {
            // When the summon popup is missing, the cards are neither shown nor added to the
            // collection.
            if (PopupDisplayer.Instance.SummonPopup == null) {
                Debug.LogError("summon popup not found (popup displayer)");
            } else {
                // Made once, so the popup shows the same objects as those added to the collection.
                IEnumerable<PlayerCardLevel> cards = 
                    cardRewards.Select(cardReward => PlayerCardLevel.Create(cardReward.OwnedCardId,cardReward.Value, false)).ToArray();
                foreach(PlayerCardLevel card in cards)
                    ServerConnection.PlayerCollection.AddCard(card);
                SummonPopup summonPopup = PopupDisplayer.Instance.SummonPopup;
                summonPopup.ShowPopup();
                summonPopup.ShowMultipleCards(cards);
            }
        }

        // Show other rewards
        Reward[] otherRewards = rewards.Where(r => 
            r.Type != RewardType.Card
            && r.Type != RewardType.Resource
            && r.Type != RewardType.BlockchainCard
        ).ToArray();
        // Every type other than the three handled above lands here, e.g. Gold, Gems, Crystals and
        // MaxStamina, so a MaxStamina reward is both shown and applied below.
        if(otherRewards.Count() > 0) {
            if(PopupDisplayer.Instance.CurrencyRewardPopup == null) {
                Debug.LogError("Reward info popup not found (popup displayer)");
            } else {
                PopupCurrencyReward popup = PopupDisplayer.Instance.CurrencyRewardPopup;
                
                // The localisation key is "popup_GotReward" plus the plural suffix for the reward
                // count.
                // Shown first, so that its slots are active when they are filled.
                popup.ShowPopup();
                popup.SetMessage(Localisation.GetFormattedText("popup_GotReward" + Localisation.GetPluralSuffix(otherRewards.Count())));
                // Rewards fill the popup's slots by index, in array order.
                for(int i = 0; i < otherRewards.Count(); i++)
                    popup.DisplayReward(i,otherRewards[i].Type,otherRewards[i].Value.ToString());
            }
        }
        // Only MaxStamina changes state in this pass, and its value replaces the current maximum
        // instead of adding to it. The Gold, Gems, Crystals and Card cases do nothing here.
        if(ServerConnection.PlayerInfo != null && ServerConnection.PlayerCollection != null) {
            foreach(Reward reward in rewards) {
                switch(reward.Type) {
                    case RewardType.Gold:
                    break;
                    case RewardType.Gems:
                    break;
                    case RewardType.Crystals:
                    break;
                    case RewardType.Card:
                    break;
                    case RewardType.MaxStamina:
                    ServerConnection.PlayerInfo.MaxStamina = reward.Value;
                    break;
                }
            }
        }
    }

    static void ShowResourcesRewards(Reward[] resourcesRewards) {
        if(PopupDisplayer.Instance.CurrencyRewardPopup == null) {
            Debug.LogError("Reward info popup not found (popup displayer)");
        } else {
            PopupCurrencyReward popup = PopupDisplayer.Instance.CurrencyRewardPopup;
            popup.ShowPopup();
            popup.DisplayResourceRewards(resourcesRewards);
        }
    }

    static void GiveResourceRewards(Reward[] resourcesRewards) {
        foreach(Reward reward in resourcesRewards) {
            // Switches on ResourceType, not the reward Type. Any resource kind other than gold,
            // gems or crystals is logged and skipped.
            switch (reward.ResourceType) {
                case ResourceType.Gold:
                ServerConnection.PlayerInfo.EarnGold(reward.ResourceAmount);
                break;
                case ResourceType.Gems:
                ServerConnection.PlayerInfo.EarnGems(reward.ResourceAmount);
                break;
                case ResourceType.Crystals:
                ServerConnection.PlayerInfo.EarnCrystals(reward.ResourceAmount);
                break;
                default:
                Debug.LogError("Reward type unknown!");
                break;
            }
        }
    }

    static void ShowBlockchainRewards(Reward[] rewards, bool hasLinkedWallet) {
        string messageKey = null;
        // The key depends only on the wallet flag; the rewards array itself is not read.
        if (hasLinkedWallet) {
            messageKey = "notification_blockchain_card_with_boo";
        } else {
            messageKey = "notification_blockchain_card_no_boo";
        }
        string message = Localisation.GetFormattedText(messageKey);
        // Goes through the null-checked helper, so a missing displayer only logs an error.
        PopupMessageManager.NewInfoPopup(message);
    }
}
