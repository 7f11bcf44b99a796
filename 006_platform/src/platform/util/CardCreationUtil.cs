/*
 * Creates and saves cards for a profile. It can top up owned copies per card type to a target,
 * give a given quantity of one type, or build a pack of 7 common, 2 uncommon and 1 rare with a
 * possible upgraded bonus card. Each path saves the new cards, updates card history for cards with
 * a level above 0, and calls Achievements.AddedCard once per operation.
 */
using System;
using System.Collections.Generic;
using platform.model.entity;
using platform.model.entity.card;
using platform.service.achievement;
using battle.util;
using java.util;
using platform.message.store;

namespace platform.util
{
	public class CardCreationUtil
	{
		private const int CARD_PACK_NEW_GUARANTEES = 4;

		public static void EnsureAllCards(Profile p, bool tradable)
		{
			CardCreationUtil.EnsureAllCards(p, tradable, 3);
		}

		/// <summary>
		/// Every available public type is raised to numberPerType copies. If one copy is owned and
		/// the target is 3, two are made. CreateCards is used here rather than GiveCardsAndSave so
		/// that the achievement call happens once at the end, not once per type.
		/// </summary>
		public static void EnsureAllCards(Profile p, bool tradable, int numberPerType)
		{
			List<Card> cards = Card.FindByOwner(p);
			bool addedAny = false;
			foreach (CardType cardType in CardType.AllPublic())
			{
				if (cardType.available)
				{
					int owned = CardCreationUtil.HasCardsOfType(cards, cardType);
					int missing;
					if ((missing = numberPerType - owned) > 0)
					{
						CardCreationUtil.CreateCards(missing, p, cardType, tradable, false);
						addedAny = true;
					}
				}
			}
			if (addedAny)
			{
				Achievements.AddedCard(p);
			}
		}

		/// <summary>
		/// For each type in sourceCards, the target is the number of source cards of that type. New
		/// cards are appended to cards, so later source cards of the same type count them as owned.
		/// If the source holds two of a type and none are owned, the first pass makes 2 and the
		/// second pass makes 0.
		/// </summary>
		public static void EnsureProfileCards(Profile p, ICollection<Card> sourceCards, bool trade)
		{
			List<Card> cards = Card.FindByOwner(p);
			foreach (Card card in sourceCards)
			{
				CardType type = card.type;
				if (type.available)
				{
					int owned = CardCreationUtil.HasCardsOfType(cards, type);
					int missing = CardCreationUtil.HasCardsOfType(sourceCards, type) - owned;
					if (missing > 0)
					{
						List<Card> collection = CardCreationUtil.GiveCardsAndSave(missing, p, type, trade);
						cards.AddRange(collection);
					}
				}
			}
		}

		public static List<Card> GiveCardsAndSave(int qty, Profile p, CardType ct, bool tradable, bool randomTier)
		{
			List<Card> list = CardCreationUtil.CreateCards(qty, p, ct, tradable, randomTier);
			// A quantity of 0 or less yields an empty list and no achievement call.
			if (list.Count != 0)
			{
				Achievements.AddedCard(p);
			}
			return list;
		}

		private static List<Card> CreateCards(int qty, Profile p, CardType ct, bool tradable, bool randomTier)
		{
			List<Card> list = new List<Card>();
			LogUtil.game.Info("Giving away cards type=" + ct.name + ", quantity=" + qty + ", player=" + p.name);
			for (int i = 0; i < qty; i++)
			{
				Card card = new Card(p.Id(), ct);
				card.tradable = tradable;
				if (randomTier)
				{
					// With a roll above 0.99 the card gets level 2, above 0.96 it gets level 1,
					// otherwise it keeps its default level.
					card.level = CardCreationUtil.GetRandomLevel(0.96, 0.99);
				}
				// The card is saved before its history update, so the history entry refers to a
				// stored card.
				card.Save();
				if (card.level > 0)
				{
					platform.model.entity.card.CardHistoryEntity.Update(p, card);
				}
				list.Add(card);
			}
			return list;
		}

		public static List<Card> GiveCardsAndSave(int qty, Profile p, CardType ct, bool tradable)
		{
			return CardCreationUtil.GiveCardsAndSave(qty, p, ct, tradable, false);
		}

		public static List<Card> GiveCardPack(Profile p)
		{
			List<Card> list = CardCreationUtil.GenerateCards(p, 7, 2, 1);
			foreach (Card card in list)
			{
				// History is updated with the instance that Save returns, not the one that was
				// generated.
				Card saved = card.Save();
				if (saved.level > 0)
				{
					platform.model.entity.card.CardHistoryEntity.Update(p, saved);
				}
			}
			Achievements.AddedCard(p);
			return list;
		}

		public static List<Card> GiveCardPackNew(Profile p)
		{
			List<Card> list = CardCreationUtil.GenerateCards(p, 7, 2, 1);
			JavaHashSet<int> slots = new JavaHashSet<int>();
			// The slots are kept in a set, so duplicate draws do not count, and the loop ends only
			// after 4 distinct indices are picked. A pack always has 10 or 11 cards, so this can
			// finish.
			while (slots.Count < CARD_PACK_NEW_GUARANTEES)
			{
				slots.Add(battle.util.RandomUtil.Rnd(list.Count));
			}
			int latestSet = platform.model.entity.vars.Vars.LatestSet();
			foreach (int slot in slots)
			{
				Card original = list[slot];
				// Each replacement keeps the original's rarity and level but draws its type from
				// sets at or above the latest set. The replaced card is never saved.
				Card replacement = new Card(p.Id(), CardCreationUtil.RandomForRarityAndSet(original.type.rarity, latestSet));
				replacement.level = original.level;
				list[slot] = replacement;
			}
			foreach (Card card in list)
			{
				card.Save();
				if (card.level > 0)
				{
					platform.model.entity.card.CardHistoryEntity.Update(p, card);
				}
			}
			Achievements.AddedCard(p);
			return list;
		}

		public static CardType RandomForRarity(int rarity)
		{
			List<CardType> list = new List<CardType>();
			foreach (CardType cardType in CardType.AllPublic())
			{
				if (cardType.rarity == rarity)
				{
					list.Add(cardType);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list[RandomUtil.Rnd(list.Count)];
		}

		public static CardType RandomForRarityAndSet(int rarity, int set)
		{
			List<CardType> list = new List<CardType>();
			foreach (CardType cardType in CardType.AllPublic())
			{
				// The set test uses >=, so types from the given set and from any later set
				// qualify. If nothing matches, the result is null.
				if (cardType.rarity == rarity && cardType.set >= set)
				{
					list.Add(cardType);
				}
			}
			if (list.Count == 0)
			{
				return null;
			}
			return list[RandomUtil.Rnd(list.Count)];
		}

		public static CardType RandomForRarityBiased(ICollection<short> completedCardTypes, int rarity)
		{
			List<CardType> list = new List<CardType>();
			foreach (CardType cardType in CardType.AllPublic())
			{
				if (cardType.rarity == rarity)
				{
					if (!completedCardTypes.Contains(cardType.Id().Value))
					{
						list.Add(cardType);
					}
				}
			}
			// If every type of this rarity is already completed, the bias is dropped and the pick
			// is made from all types of that rarity.
			if (list.Count == 0)
			{
				return CardCreationUtil.RandomForRarity(rarity);
			}
			return list[RandomUtil.Rnd(list.Count)];
		}

		private static int HasCardsOfType(ICollection<Card> profileCards, CardType ct)
		{
			int num = 0;
			foreach (Card card in profileCards)
			{
				if (card.type.Equals(ct))
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Card types are split by rarity 0, 1 and 2, and each bucket is shuffled. Poll takes from
		/// the front, so within one pack no type repeats inside a rarity until its bucket runs out.
		/// </summary>
		private static List<Card> GenerateCards(Profile p, int common, int uncommon, int rare)
		{
			List<CardType> list = new List<CardType>();
			List<CardType> list2 = new List<CardType>();
			List<CardType> list3 = new List<CardType>();
			foreach (CardType cardType in CardType.AllPublic())
			{
				if (cardType.rarity == 0)
				{
					list.Add(cardType);
				}
				if (cardType.rarity == 1)
				{
					list2.Add(cardType);
				}
				if (cardType.rarity == 2)
				{
					list3.Add(cardType);
				}
			}
			RandomUtil.Random().Shuffle<CardType>(list);
			RandomUtil.Random().Shuffle<CardType>(list2);
			RandomUtil.Random().Shuffle<CardType>(list3);
			List<Card> list4 = new List<Card>();
			for (int i = 0; i < common; i++)
			{
				list4.Add(new Card(p.Id(), CardCreationUtil.Poll(list)));
			}
			for (int i = 0; i < uncommon; i++)
			{
				list4.Add(new Card(p.Id(), CardCreationUtil.Poll(list2)));
			}
			for (int i = 0; i < rare; i++)
			{
				list4.Add(new Card(p.Id(), CardCreationUtil.Poll(list3)));
			}
			// The bonus card is present only when the roll exceeds 0.8. It is level 2 above 0.95
			// and level 1 in (0.8, 0.95]. Its type comes from RandomCardUtil, not from the rarity
			// buckets.
			sbyte randomLevel = CardCreationUtil.GetRandomLevel(0.8, 0.95);
			if (randomLevel > 0)
			{
				Card card = new Card(p.Id(), RandomCardUtil.GetRandomCardType());
				card.level = randomLevel;
				list4.Add(card);
			}
			return list4;
		}

		private static CardType Poll(List<CardType> list)
		{
			// Once a bucket is empty, Poll returns null, and the card is constructed with that
			// null type.
			if (list.Count == 0)
			{
				return null;
			}
			CardType result = list[0];
			list.RemoveAt(0);
			return result;
		}

		/// <summary>
		/// Both comparisons are strict. With thresholds 0.8 and 0.95, a roll of 0.9 gives 1, a roll
		/// of 0.97 gives 2, and a roll of exactly 0.8 gives 0.
		/// </summary>
		public static sbyte GetRandomLevel(double level1Threshold, double level2Threshold)
		{
			double num = battle.util.RandomUtil.Rnd();
			sbyte b = 0;
			if (num > level2Threshold)
			{
				b = 2;
			}
			else if (num > level1Threshold)
			{
				b = 1;
			}
			return b;
		}
	}
}
