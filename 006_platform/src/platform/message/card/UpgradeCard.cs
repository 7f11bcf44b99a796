/*
 * Combines three owned cards of one type and level into the first of them, raising its level by
 * one. The loop checks each card in order and fails on the first breach, so nothing changes unless
 * all three pass. Only then are the other two reassigned, the first upgraded, its stats and
 * history updated, and achievements unlocked.
 */
using System.Collections.Generic;
using platform.model.entity.card;
using platform.service.achievement;
using platform.util;

namespace platform.message.card {
	public class UpgradeCard : CardMessage {
		public List<long?> cardIds;
		
		/// <summary>
		/// Cards at this level can't be upgraded any further; reaching it unlocks the second
		/// crafting achievement.
		/// </summary>
		private const int MaxUpgradeLevel = 2;

		public override Message Handle() {
			if (sender.IsDemo()) return DemoFail();
			if (cardIds == null) return Fail("You must set the cardIds argument.");
			if (cardIds.Count != 3) return Fail("Three cards are needed to upgrade a card.");

			var cards = new List<Card>();
			var firstCardId = cardIds[0];
			CardType type = null;
			sbyte? level = null;
			foreach (var cardId in cardIds) {
				var card = Card.FindCardByOwner(cardId, sender);
				if (card == null) return Fail("The scrolls need to be owned by you. Could not find one of the scrolls.");
				// Only the first card may be untradable, so a starter card can be upgraded but
				// never consumed.
				if (!card.tradable && !cardId.Equals(firstCardId)) return Fail("You can't use scrolls from your starter deck to upgrade another scroll.");
				if (type != null && !card.type.Equals(type)) return Fail("All scrolls need to have the same type.");
				if (level != null && card.level != level) return Fail("All scrolls need to have the same level.");
				// Rejects a card equal to one already collected, for example an id listed twice.
				if (cards.Contains(card)) return Fail("You need three unique scrolls.");
				if (card.level >= MaxUpgradeLevel) return Fail("The scroll has reached the current max level.");
				cards.Add(card);
				level = card.level;
				type = card.type;
			}

			// Hands the second and third cards to the profile that ProfileUtil.FindUpgrade
			// returns; the first card stays with the sender.
			DeckUtil.ReassignCardsAndRepair(cards.GetRange(1, cards.Count - 1), ProfileUtil.FindUpgrade());
			var upgradedCard = cards[0];
			// Example: three level-0 cards yield one level-1 card, and three level-1 cards yield a
			// level-2 card, the max.
			upgradedCard.level++;
			CardStatEntity.FindOrCreate(upgradedCard.Id());
			if (upgradedCard.level == 1) {
				//Only update the history on the new (potentially) level 1 cards
				CardHistoryEntity.Update(sender, upgradedCard);
				Achievements.CraftLvl1.Unlock(sender);
			} else if (upgradedCard.level == MaxUpgradeLevel) {
				Achievements.CraftLvl2.Unlock(sender);
			}

			return Ok();
		}
	}
}
