/*
 * Deck setups build the deck that one side of a match plays with. IsFor matches a setup to a
 * Target, and GetDeck(profileId, deckName) produces the deck. Some setups read the player's own
 * stored deck and validate it. Others copy another profile's deck or a random lab deck, or build a
 * deck from card type ids. DeckUtil turns those copies into BorrowedCard lists owned by the
 * requesting profile. DeckSetups joins several setups into one deck, and RandomCardUtil supplies
 * random card types weighted by rarity. All storage and lookups go through ISetupServices, which
 * falls back to NoSetupServices.Instance when none is given.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
	// A deck borrowed from another profile, by uuid.
	public class BorrowDeckSetup : DeckSetup, TargetSetup {

		private readonly Target target;
		private readonly string fromProfileUuid;
		private readonly string deckToBorrow;
		private readonly ISetupServices services;

		public BorrowDeckSetup(Target target, string fromProfileUuid, string deckName, ISetupServices services = null) {
			this.target = target;
			this.fromProfileUuid = fromProfileUuid;
			this.deckToBorrow = deckName;
			this.services = services ?? NoSetupServices.Instance;
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		/// <summary>
		/// The deckName argument is ignored: the stored deck name is looked up on the profile
		/// resolved from the uuid. A missing profile or deck throws NullReferenceException naming
		/// it. The cards become borrowed cards owned by profileId, while the deck keeps the source
		/// deck's Id.
		/// </summary>
		public Deck GetDeck(int profileId, string deckName) {
			int? fromProfileId = services.FindProfileIdByUuid(fromProfileUuid);
			if (!fromProfileId.HasValue) {
				throw new NullReferenceException("BorrowDeckSetup: no profile " + fromProfileUuid);
			}
			DeckEntity deck = services.FindDeck(fromProfileId.Value, deckToBorrow);
			if (deck == null) {
				throw new NullReferenceException("BorrowDeckSetup: no deck " + deckToBorrow);
			}
			return DeckUtil.CreateBorrowedDeck(deck, profileId);
		}

		public string FromProfileUuid() {
			return fromProfileUuid;
		}

		public string DeckToBorrow() {
			return deckToBorrow;
		}
	}

	/// <summary>
	/// Gives the side a random lab deck from the services. It ignores the deck name, and the asking
	/// profile only becomes the owner of the borrowed cards.
	/// </summary>
	public class BorrowLabDeckSetup: DeckSetup, TargetSetup {

		private readonly Target target;
		private readonly ISetupServices services;

		public BorrowLabDeckSetup(Target target, ISetupServices services = null) {
			this.target = target;
			this.services = services ?? NoSetupServices.Instance;
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		public Deck GetDeck(int profileId, string deckName) {
			DeckEntity entity = services.GetRandomLabDeck();
			if (entity == null) {
				throw new IllegalActionException("Could not find any active deck.");
			}
			return new Deck(BorrowedCard.ToBorrowedCards(entity.GetCards(), profileId), entity.Id);
		}
	}
	// A deck made of the given card types.
	public class CustomDeckSetup : DeckSetup, TargetSetup {

		private readonly Target target;
		private readonly List<short> cardTypeIds;
		private readonly CardDatabase cards;

		/// <summary>
		/// The fields are assigned before the empty-list check, so an empty list fails with
		/// ArgumentException. Unknown ids are caught only later, when GetDeck resolves each id
		/// through the card database.
		/// </summary>
		public CustomDeckSetup(Target target, List<short> cardTypeIds, CardDatabase cards) {
			this.target = target;
			this.cardTypeIds = cardTypeIds;
			this.cards = cards;
			if (cardTypeIds.Count == 0) {
				throw new ArgumentException("A deck needs at least one scroll.");
			}
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		public Deck GetDeck(int profileId, string deckName) {
			return DeckUtil.CreateBorrowedDeck(cards, cardTypeIds, profileId);
		}
	}
	/// <summary>
	/// Combines two or more setups into one deck for the same side. The constructor counts
	/// DefaultDeckSetup and LimitedDeckSetup entries, the ones where the player picks a deck, and
	/// rejects more than one. ShouldChooseDeck therefore tells whether exactly one is present.
	/// </summary>
	public class DeckSetups : DeckSetup, TargetSetup, UntypedDeckDescription {

		private readonly List<DeckSetup> deckSetups;
		private readonly bool chooseDeck;
	
		public DeckSetups(List<DeckSetup> deckSetups) {
			if (deckSetups.Count < 2) {
				throw new InvalidOperationException("Can't create DeckSetups with less than two DeckSetups.");
			}
			int chooseDeckCount = 0;
			foreach (DeckSetup setup in deckSetups) {
				if (setup is DefaultDeckSetup || setup is LimitedDeckSetup) {
					chooseDeckCount += 1;
				}
			}
			if (chooseDeckCount >= 2) {
				throw new InvalidOperationException("Can't choose deck more than once. Has " + chooseDeckCount + ".");
			}
			this.deckSetups = deckSetups;
			chooseDeck = chooseDeckCount > 0;
		}

		/// <summary>
		/// Cards are appended in list order, and each setup gets the same profileId and deckName.
		/// The result gets deck id 0 because it matches no single stored deck.
		/// </summary>
		public Deck GetDeck(int profileId, string deckName) {
			List<Card> cards = new List<Card>();
			foreach (var deckSetup in deckSetups) {
				cards.AddRange(deckSetup.GetDeck(profileId, deckName).GetCards());
			}
			return new Deck(cards, 0);
		}

		/// <summary>
		/// Same concatenation, limited to the setups that SetupMap.IsBorrowedDeck accepts. When no
		/// setup qualifies, the deck is empty.
		/// </summary>
		public Deck GetBorrowedDeck(int profileId, string deckName) {
			List<Card> cards = new List<Card>();
			foreach (var deckSetup in deckSetups) {
				if (SetupMap.IsBorrowedDeck(deckSetup)) {
					cards.AddRange(deckSetup.GetDeck(profileId, deckName).GetCards());
				}
			}
			return new Deck(cards, 0);
		}

		public bool IsFor(Target target) {
			// Only the first setup's target decides the answer.
			return deckSetups[0].IsFor(target);
		}

		public bool ShouldChooseDeck() {
			return chooseDeck;
		}

		public bool IsBorrowingCards() {
			foreach (var deckSetup in deckSetups) {
				if (SetupMap.IsBorrowedDeck(deckSetup)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Joins the descriptions of the setups that implement UntypedDeckDescription and skips
		/// null results. Each description carries its own trailing newline, so none is added here.
		/// </summary>
		public string UntypedDescription(bool fromYourPerspective) {
			var sb = new System.Text.StringBuilder();
			foreach (var deckSetup in deckSetups) {
				if (deckSetup is UntypedDeckDescription) {
					var typed = deckSetup as UntypedDeckDescription;
					string description = typed.UntypedDescription(fromYourPerspective);
					if (description != null) {
						sb.Append(description);
					}
				}
			}
			return sb.ToString();
		}
			
		/// <summary>
		/// Returns the internal list itself, so any change a caller makes to it changes this setup.
		/// </summary>
		public List<DeckSetup> Setups() {
			return deckSetups;
		}
	}

	/// <summary>
	/// Turns stored decks, or lists of card type ids, into decks of BorrowedCard owned by newOwner.
	/// </summary>
	public static class DeckUtil {
		public static Deck CreateBorrowedDeck(DeckEntity deckEntity, int newOwner) {
			return new Deck(BorrowedCard.ToBorrowedCards(deckEntity.GetCards(), newOwner), deckEntity.Id);
		}

		/// <summary>
		/// Each id becomes one borrowed card, in the same order and with duplicates kept, so ids
		/// {5, 5, 9} give three cards. The first unknown id throws ArgumentException, and the deck
		/// id is 0.
		/// </summary>
		public static Deck CreateBorrowedDeck(CardDatabase cards, List<short> cardTypeIds, int newOwner) {
			List<Card> list = new List<Card>();
			foreach (short cardTypeId in cardTypeIds) {
				CardType type = cards.Find(cardTypeId);
				if (type == null) {
					throw new ArgumentException("Unknown card type: " + cardTypeId);
				}
				list.Add(new BorrowedCard(type, newOwner));
			}
			return new Deck(list, 0);
		}
	}

	/// <summary>
	/// Picks public card types at random by first rolling a rarity and then choosing a type of that
	/// rarity.
	/// </summary>
	public static class RandomCardUtil {
		public static CardType GetRandomCardType(CardDatabase cards) {
			return GetRandomCardType(cards, RandomUtil.Random());
		}

		public static CardType GetRandomCardType(CardDatabase cards, JavaRandom rnd) {
			return GetRandomCardType(cards, GetRandomRarity(cards, rnd), rnd);
		}

		public static CardType GetRandomCardType(CardDatabase cards, int rarity, JavaRandom rnd) {
			// The rarity is clamped to 0..MaxRarity, so asking for rarity 7 when the highest
			// public rarity is 4 draws from rarity 4. The type is then chosen uniformly among
			// public types of exactly that rarity.
			var cardTypes = RarityToCardTypes(cards, System.Math.Max(0, System.Math.Min(rarity, MaxRarity(cards))));
			return cardTypes[rnd.NextInt(cardTypes.Count)];
		}

		private static int GetRandomRarity(CardDatabase cards, JavaRandom rnd) {
			// The roll is checked against falling thresholds: above 0.99 gives 4, above 0.975
			// gives 3, above 0.9 gives 2, above 0.7 gives 1, and anything else gives 0. For
			// example, 0.95 gives rarity 2, but it is capped to 1 when no public card is rarer
			// than 1.
			double rarityRoll = rnd.NextDouble();
			int rarity = 0;
			if (rarityRoll > 0.99) rarity = 4;
			else if (rarityRoll > 0.975) rarity = 3;
			else if (rarityRoll > 0.9) rarity = 2;
			else if (rarityRoll > 0.7) rarity = 1;
			return System.Math.Min(rarity, MaxRarity(cards));
		}

		/// <summary>
		/// Highest Rarity among all public card types, or 0 when there are none.
		/// </summary>
		private static int MaxRarity(CardDatabase cards) {
			int max = 0;
			foreach (CardType cardType in cards.AllPublic()) {
				max = System.Math.Max(max, cardType.Rarity);
			}
			return max;
		}

		private static List<CardType> RarityToCardTypes(CardDatabase cards, int rarity) {
			List<CardType> cardTypes = new List<CardType>();
			foreach (CardType cardType in cards.AllPublic()) {
				if (cardType.Rarity == rarity) {
					cardTypes.Add(cardType);
				}
			}
			return cardTypes;
		}
	}

	/// <summary>
	/// Uses the player's own saved deck named deckName. A null target matches every side.
	/// </summary>
	public class DefaultDeckSetup : DeckSetup, TargetSetup, UntypedDeckDescription {
		private readonly Target? target;
		private readonly ISetupServices services;

		public DefaultDeckSetup(Target? target, ISetupServices services = null) {
			this.target = target;
			this.services = services ?? NoSetupServices.Instance;
		}

		public bool IsFor(Target target) {
			// Null target (unknown).
			return this.target == null || this.target == target;
		}

		public Deck GetDeck(int profileId, string deckName) {
			DeckEntity deck = services.FindDeck(profileId, deckName);
			ValidateDeck(profileId, deck);
			return new Deck(deck);
		}

		/// <summary>
		/// A missing deck always throws. Decks of robot profiles skip rule validation. For everyone
		/// else, any violation marks the deck invalid through the services and then throws with the
		/// first violation's message.
		/// </summary>
		private void ValidateDeck(int profileId, DeckEntity deck) {
			if (deck == null) {
				throw new InvalidDeckException("Trying to sign in to a battle with non-existant deck.");
			}
			if (!services.IsRobot(profileId)) {
				List<string> violations = services.ValidateDeck(deck);
				if (violations.Count > 0) {
					services.SetDeckInvalid(deck);
					throw new InvalidDeckException("The deck " + deck.Name + " is invalid. " + violations[0]);
				}
			}
		}

		public string UntypedDescription(bool fromYourPerspective) {
			return (fromYourPerspective ? "- You" : "- Your opponent") + " choose a deck.\n";
		}
	}

	/// <summary>
	/// Raised when a player's chosen deck is missing or breaks the deck rules.
	/// </summary>
	public class InvalidDeckException : Exception {
		public InvalidDeckException(string msg) : base(msg) {
		}
	}

	/// <summary>
	/// Asks the services for the player's limited-format deck of the given name.
	/// </summary>
	public class LimitedDeckSetup : DeckSetup, TargetSetup {

		private readonly Target target;
		private readonly ISetupServices services;

		public LimitedDeckSetup(Target target, ISetupServices services = null) {
			this.target = target;
			this.services = services ?? NoSetupServices.Instance;
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		public Deck GetDeck(int profileId, string deckName) {
			return services.GetLimitedDeck(profileId, deckName);
		}
	}

	/// <summary>
	/// Gives the side count random cards.
	/// </summary>
	public class RandomCardsSetup : DeckSetup, TargetSetup, UntypedDeckDescription {
		private readonly Target target;
		private readonly int count;
		private readonly CardDatabase cards;
		private readonly List<short> cardTypeIds = new List<short>();

		public RandomCardsSetup(Target target, int count, CardDatabase cards) {
			this.target = target;
			this.count = count;
			this.cards = cards;
			// The card types are rolled once, here in the constructor. Every GetDeck call on this
			// instance therefore returns the same types, newly wrapped as borrowed cards for the
			// asking profile. A count of 0 or less leaves the list empty.
			for (int i = 0; i < count; i++) {
				cardTypeIds.Add((short)RandomCardUtil.GetRandomCardType(cards).Id);
			}
		}
			
		public Deck GetDeck(int profileId, string deckName) {
			return DeckUtil.CreateBorrowedDeck(cards, cardTypeIds, profileId);
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		public string UntypedDescription(bool fromYourPerspective) {
			return (fromYourPerspective ? "- You" : "- Your opponent") + " start with " + count + " random scrolls.\n";
		} 
	}

	/// <summary>
	/// Asks the services for the profile's tournament deck; deckName is not used.
	/// </summary>
	public class TournamentDeckSetup : DeckSetup, TargetSetup {

		private readonly Target target;
		private readonly ISetupServices services;

		public TournamentDeckSetup(Target target, ISetupServices services = null) {
			this.target = target;
			this.services = services ?? NoSetupServices.Instance;
		}

		public bool IsFor(Target target) {
			return this.target == target;
		}

		public Deck GetDeck(int profileId, string deckName) {
			return services.GetTournamentDeck(profileId);
		}
	}
}
