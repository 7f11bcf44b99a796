/*
 * Runs limited play: a profile enters, with only the first entry free, builds a 35-card collection
 * by picking from seeded rows of four card types, plays up to six games, and claims a reward by
 * wins. Picks and offers work on the profile's unsaved LimitedEntity, found by FindUnsaved. Offers
 * come from that entity's seed and the current collection size, so with the same settings they
 * stay the same until a card is picked. HandleGameEnd ends a run at five wins or two losses, and
 * CalculateReward holds the fixed reward table.
 */
using System;
using System.Collections.Generic;
using battle.setup;
using battle.util;
using CallersBane.Gameplay;
using platform.message.limited;
using platform.message.store;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.limited;
using platform.model.entity.store;
using platform.model.entity.vars;
using platform.service.achievement;
using platform.service.card;
using platform.util;
using Card = platform.model.entity.card.Card;
using RandomCardUtil = platform.message.store.RandomCardUtil;
using BorrowedCard = platform.model.entity.card.BorrowedCard;
using IllegalActionException = platform.util.IllegalActionException;
using RandomUtil = battle.util.RandomUtil;

namespace platform.service.limited
{
	public class LimitedService
	{
		public static readonly int ENTRANCE_FEE_GOLD;
		public const int CARDS_PER_ROW = 4;
		public const int COLLECTION_SIZE = 35;
		public const int MIN_DECK_SIZE = 30;
		public const sbyte NUMBER_OF_GAMES = 6;
		public const sbyte MAX_NUMBER_OF_WINS = 5;
		public const sbyte MAX_NUMBER_OF_LOSSES = 2;
		private static readonly long ENTRANCE_FEE_STORE_ITEM_ID;
		private static readonly List<LimitedService.Reward> rewardLevels = new List<LimitedService.Reward>();

		/// <summary>
		/// Runs once, on first use of the type, and needs the limited store item; if reading it
		/// throws, the type cannot be used. rewardLevels gets six entries, indexed by wins 0 to 5.
		/// </summary>
		static LimitedService()
		{
			StoreItemEntity limitedStoreItem = StoreItemEntity.FindLimitedStoreItem();
			ENTRANCE_FEE_GOLD = limitedStoreItem.CostGold();
			ENTRANCE_FEE_STORE_ITEM_ID = ((long) limitedStoreItem.Id());
			for (int i = 0; i <= MAX_NUMBER_OF_WINS; i++)
			{
				rewardLevels.Add(CalculateReward(i));
			}
		}

		public static void EnterLimited(Profile profile)
		{
			if (HasUnsavedLimited(profile))
			{
				throw new IllegalActionException("You can only build one limited collection at a time.");
			}
			if (HasDeck(profile))
			{
				throw new IllegalActionException("You can't have more than one ongoing limited deck.");
			}
			// HasLimited is checked before the new entity is saved, since afterwards it would
			// always be true, so a profile's first entry costs nothing.
			bool chargeFee = false;
			if (LimitedEntity.HasLimited(profile))
			{
				chargeFee = true;
			}
			// The seed fixes every row offered in this run; gamesLeft starts at 6.
			LimitedEntity le = new LimitedEntity(profile, RandomUtil.Rnd(int.MaxValue), NUMBER_OF_GAMES);
			le.Save();
			if (chargeFee)
			{
				TransactionService.SubGold(profile, ENTRANCE_FEE_GOLD);
			}
		}

		public static bool HasUnsavedLimited(Profile profile)
		{
			return LimitedEntity.FindUnsaved(profile) != null;
		}

		/// <summary>
		/// A deck of a claimed run is over, so it does not count.
		/// </summary>
		public static bool HasDeck(Profile profile)
		{
			return LimitedDeckEntity.ActiveFor(profile).Count != 0;
		}

		public static List<Card> GetCollectionCards(Profile profile)
		{
			LimitedEntity limited = EnsureHasCollection(profile);
			return GetLimitedCards(LimitedCollectionEntity.Find(limited));
		}

		public static void SelectCard(Profile profile, short? cardTypeId)
		{
			LimitedEntity limited = EnsureHasCollection(profile);
			// The type must be in the current row of four; at a full collection that row is empty,
			// so this check throws before the size check below.
			if(!IsSelectable(profile, ((long) cardTypeId)))
			{
				throw new IllegalActionException("You are trying to select a not selectable limited card.");
			}
			List<long?> cardIds = LimitedCollectionEntity.Find(limited);
			if (cardIds.Count >= COLLECTION_SIZE)
			{
				throw new IllegalActionException("You are trying to select a card for a complete collection.");
			}
			ICollection<Card> cardsForType = CardPoolService.GetCardsForType(cardTypeId);
			LimitedCollectionEntity limitedCollection = null;
			// Reuses the first pool card of the type not yet in this collection, so a type picked
			// twice gets a different card id each time; a new card is created only when every
			// existing one is taken.
			foreach (Card card in cardsForType)
			{
				if (!cardIds.Contains(card.Id()))
				{
					limitedCollection = new LimitedCollectionEntity(limited, card.Id());
					limitedCollection.Save();
					break;
				}
			}
			if (limitedCollection == null)
			{
				Card card2 = CardPoolService.CreateCard(cardTypeId);
				limitedCollection = new LimitedCollectionEntity(limited, card2.Id());
				limitedCollection.Save();
			}
		}

		private static LimitedEntity EnsureHasCollection(Profile profile)
		{
			LimitedEntity ue = LimitedEntity.FindUnsaved(profile);
			if (ue == null)
			{
				throw new IllegalActionException("Could not find a collection for " + java.lang.JString.ValueOf(profile.Id()));
			}
			return ue;
		}

		public static List<short> GetNextCardTypes(Profile profile)
		{
			return GetNextCardTypes(profile, 12);
		}

		public static List<Card> ToCards(List<LimitedDeckCardEntity> ldces)
		{
			List<long?> ids = new List<long?>();
			foreach (LimitedDeckCardEntity ldce in ldces)
			{
				ids.Add(ldce.cardId);
			}
			return CardPoolService.GetCards(ids);
		}

		public static CallersBane.Gameplay.Deck GetDeck(Profile profile, string deck)
		{
			LimitedEntity le = LimitedEntity.FindUnclaimed(profile, deck);
			if (le == null)
			{
				throw new ArgumentException("Could not find the limited entity for the deck " + deck);
			}
			return GetDeck(le);
		}

		public static CallersBane.Gameplay.Deck GetDeck(LimitedEntity le)
		{
			LimitedDeckEntity lde = LimitedDeckEntity.Find(le);
			if (lde == null)
			{
				throw new ArgumentException("Could not find the limited deck for " + java.lang.JString.ValueOf(le.Id()));
			}
			List<LimitedDeckCardEntity> ldces = LimitedDeckCardEntity.FindFor(le);
			if (ldces == null)
			{
				throw new ArgumentException("Could not find the limited deck cards for " + java.lang.JString.ValueOf(le.Id()));
			}
			return new CallersBane.Gameplay.Deck(GameplayCards.ToGameplay(BorrowedCard.ToBorrowedCards(ToCards(ldces), le.profileId)), lde.Id().Value);
		}

		private static bool IsSelectable(Profile profile, long cardType)
		{
			List<short> types = GetNextSelectableCardTypes(profile);
			foreach (short selectableType in types)
			{
				if (selectableType == cardType)
				{
					return true;
				}
			}
			return false;
		}

		private static List<short> GetNextSelectableCardTypes(Profile profile)
		{
			return GetNextCardTypes(profile, CARDS_PER_ROW);
		}

		/// <summary>
		/// Each row of four reseeds the generator with seed + (existing + k) × 10066331 for row k.
		/// With 2 cards picked, a 12-card preview uses rows at +2, +3 and +4 steps, and its first
		/// row matches the selectable row of four.
		/// </summary>
		private static List<short> GetNextCardTypes(Profile profile, int numberOfCards)
		{
			LimitedEntity le = LimitedEntity.FindUnsaved(profile);
			if (le == null)
			{
				throw new IllegalActionException("Trying to get next cards for a profile that has not entered a limited: " + java.lang.JString.ValueOf(profile.Id()));
			}
			int existing = LimitedCollectionEntity.Find(le).Count;
			JavaRandom rnd = java.lang.JavaRandoms.NewRandom();
			long seed = le.seed.Value + (long) existing * 10066331L;
			List<short> cardTypes = new List<short>();
			List<short> selectable = new List<short>();
			// Caps the output at four per missing card: with 33 cards only 8 types come back, and
			// with 35 none.
			numberOfCards = Math.Min((COLLECTION_SIZE - existing) * CARDS_PER_ROW, numberOfCards);
			double rareProb = Vars.LimitedRareProbability();
			double uncommonProb = Vars.LimitedUncommonProbability();
			for (int i = 0; i < numberOfCards; i++)
			{
				if (i % CARDS_PER_ROW == 0)
				{
					rnd.SetSeed(seed);
					seed += 10066331L;
					cardTypes.Clear();
				}
				double r = rnd.NextDouble();
				int rarity = 0;
				// Rarity codes are 2 rare, 1 uncommon and 0 common; with probabilities 0.1 and
				// 0.3, r = 0.25 is uncommon and r = 0.5 is common.
				if (r < rareProb)
				{
					rarity = 2;
				}
				else if (r < rareProb + uncommonProb)
				{
					rarity = 1;
				}
				short t;
				// Redraws until the type is new within this row; different rows may share types.
				do
				{
					t = RandomCardUtil.GetRandomCardTypeWeighted(rarity, rnd).Id().Value;
				} while (cardTypes.Contains(t));
				selectable.Add(t);
				cardTypes.Add(t);
			}
			return selectable;
		}

		private static List<Card> GetLimitedCards(List<long?> cardIds)
		{
			List<Card> cards = new List<Card>();
			foreach (long? id in cardIds)
			{
				// Keeps the collection's order, and a missing card throws instead of being
				// skipped.
				Card card = GetLimitedCard(id.Value);
				if (card == null)
				{
					throw new InvalidOperationException("A card in the collection can't be found among the limited cards: " + id);
				}
				cards.Add(card);
			}
			return cards;
		}

		public static Card GetLimitedCard(long cardId)
		{
			return CardPoolService.GetCard(cardId);
		}

		public static RewardProgressLimited HandleGameEnd(Game game, Player player)
		{
			LimitedEntity le = LimitedEntity.Find(player.Deck.Id());
			// gamesLeft drops by one, not below zero, and played counts games out of 6. A second
			// loss from 5 games left gives games 4, played 2 and wins 0, so losses reach 2 and the
			// run ends.
			sbyte games = (sbyte) Math.Max(0, le.gamesLeft.Value - 1);
			sbyte played = (sbyte) (NUMBER_OF_GAMES - games);
			// A win counts only when the game's winner owns this run.
			if (game.Winner.ProfileId == le.profileId.GetValueOrDefault() && le.profileId != null)
			{
				le.wins++;
				Achievements.WonLimited(Profile.FindById(player.ProfileId), le.wins.Value);
				if (le.wins >= MAX_NUMBER_OF_WINS)
				{
					// Reaching 5 wins ends the run at once: a fifth win with 2 games left sets
					// gamesLeft to 0 instead of 1.
					games = 0;
				}
			}
			else
			{
				if (played - le.wins.Value >= MAX_NUMBER_OF_LOSSES)
				{
					games = 0;
				}
			}
			le.gamesLeft = games;
			le.Save();
			// Losses are not stored; they are played minus wins.
			return new RewardProgressLimited(le.wins.Value, (played - le.wins.Value));
		}

		public static LimitedService.Reward CalculateReward(int wins)
		{
			// The constructor order is gold, rare, uncommon, common; 0 wins and any value outside
			// 1..5 get the default of 150 gold and 2 commons.
			switch (wins)
			{
			case 5:
				return new LimitedService.Reward(3500, 3, 2, 2);
			case 4:
				return new LimitedService.Reward(2000, 2, 2, 2);
			case 3:
				return new LimitedService.Reward(1500, 1, 2, 2);
			case 2:
				return new LimitedService.Reward(800, 1, 1, 2);
			case 1:
				return new LimitedService.Reward(400, 0, 1, 2);
			default:
				return new LimitedService.Reward(150, 0, 0, 2);
			}
		}

		/// <summary>
		/// Pays a finished run's reward, its gold and its scrolls by rarity, and marks the run
		/// claimed so it is paid once.
		/// </summary>
		public static void ClaimReward(Profile profile, LimitedEntity le)
		{
			LimitedService.Reward reward = CalculateReward(le.wins.GetValueOrDefault());
			TransactionService.AddGold(profile, reward.gold);
			// Each index matches the rarity code used for offers (0 common, 1 uncommon, 2 rare).
			// With 3 wins: 1500 gold, 2 common, 2 uncommon and 1 rare, each scroll given singly; a
			// missing wins value counts as 0.
			int[] counts = { reward.common, reward.uncommon, reward.rare };
			for (int rarity = 0; rarity < counts.Length; rarity++)
			{
				for (int i = 0; i < counts[rarity]; i++)
				{
					CardCreationUtil.GiveCardsAndSave(1, profile, CardCreationUtil.RandomForRarity(rarity), true);
				}
			}
			le.claimed = true;
			le.Save();
		}

		/// <summary>
		/// Returns the list built in the static constructor, not a copy.
		/// </summary>
		public static List<LimitedService.Reward> GetRewardLevels()
		{
			return rewardLevels;
		}

		public class Reward
		{
			public readonly int gold;
			public readonly int rare;
			public readonly int uncommon;
			public readonly int common;

			public Reward(int gold, int rare, int uncommon, int common)
			{
				this.gold = gold;
				this.rare = rare;
				this.uncommon = uncommon;
				this.common = common;
			}

			/// <summary>
			/// e.g. 5 wins: 2 + 2 + 3 = 7 scrolls.
			/// </summary>
			public int Count()
			{
				return ((common + uncommon) + rare);
			}
		}
	}
}
