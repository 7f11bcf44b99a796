using System;
using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign {
  /// <summary>
  /// The cards offered after a won battle. Four sources fill the same list in
  /// order, each skipping what earlier ones already gave:
  ///   1. the beaten opponent's own deck;
  ///   2. the land's merchant scrolls and encounter decks;
  ///   3. any public card out of development, picked at random;
  ///   4. the patron's pool, most like the beaten opponent's deck first.
  /// </summary>
  public sealed class OfferBuilder {
    private readonly CampaignContent content;
    private readonly CardDatabase cards;

    public OfferBuilder(CampaignContent content, CardDatabase cards) {
      this.content = content ?? throw new ArgumentNullException(nameof(content));
      this.cards = cards ?? throw new ArgumentNullException(nameof(cards));
    }

    /// <summary>
    /// The card ids offered after the battle.
    /// `extraFromOpponent` adds more cards from the beaten opponent's own deck.
    /// </summary>
    public List<int> Offer(Road road, PatronDef patron, EncounterDef beaten, bool elite, JavaRandom random,
        int extraFromOpponent = 0, LandDef land = null) {
      if (road == null) {
        throw new ArgumentNullException(nameof(road));
      }
      if (patron == null) {
        throw new ArgumentNullException(nameof(patron));
      }
      if (beaten == null) {
        throw new ArgumentNullException(nameof(beaten));
      }
      if (random == null) {
        throw new ArgumentNullException(nameof(random));
      }
      // Unknown names in the beaten deck are dropped, and copies stay, so a card held three times
      // is three entries here.
      List<CardType> nemesisDeck = beaten.Deck.Select(cards.FindByNameNoThrow)
          .Where(t => t != null).ToList();
      // Only cards that are neither the patron's own card nor a legend the road's deck already
      // holds can be offered.
      List<CardType> alike = nemesisDeck.Where(t => Offerable(road, patron, t)).ToList();

      // The count asked of the opponent's deck; with extraFromOpponent 2 and a rule of 3, up to 5
      // distinct cards come from it.
      int n = content.Rules.OfferFromOpponent + extraFromOpponent;
      List<CardType> offer = new List<CardType>();
      if (elite && alike.Count > 0) {
        // Ties on rarity fall to the lowest id, so the elite pick never depends on the random
        // draw.
        offer.Add(alike.OrderByDescending(t => t.Rarity).ThenBy(t => t.Id).First()); // a mini boss' best matching card
      }
      // An elite takes one less from the rest of that deck
      offer.AddRange(DrawByCopies(alike.Where(t => !offer.Contains(t)).ToList(), n - offer.Count, random));

      // What the opponent's deck fell short by
      int shortOfNemesis = Math.Max(0, n - offer.Count);

      // The land's own merchant, skipping anything the nemesis already gave
      List<CardType> landScrolls = Draw(LandScrolls(land)
          .Where(t => !IsLegend(t) && Offerable(road, patron, t) && !offer.Contains(t)).ToList(),
          content.Rules.OfferFromLand, random);
      // The land's shortfall is counted against the rule and not against n, so an elite's early
      // pick leaves it unchanged.
      offer.AddRange(landScrolls);

      // Then anything in the game, picked at random, whatever faction it is
      shortOfNemesis += content.Rules.OfferFromLand - landScrolls.Count;
      // Ordering by id before the draw makes the result depend only on the seed and not on the
      // order of cards.All.
      List<CardType> random3 = Draw(cards.All
          .Where(t => t.Public && !t.IsInDevelopment && !IsLegend(t) && Offerable(road, patron, t) && !offer.Contains(t))
          .OrderBy(t => t.Id).ToList(), content.Rules.OfferRandom, random);
      offer.AddRange(random3);

      // And the patron's pool, ranked by how similar the cards are to the nemesis' deck
      shortOfNemesis += content.Rules.OfferRandom - random3.Count;
      // A pool card may be a legend unless the road already holds it; only the faction fallback
      // leaves legends out.
      List<CardType> pool = PatronPool(patron).Where(t => Offerable(road, patron, t) && !offer.Contains(t)).ToList();
      // Every shortfall above moves to the patron's pool, so when that pool is large enough the
      // offer still reaches the full total of all four rules.
      offer.AddRange(MostLike(pool, nemesisDeck, content.Rules.OfferFromPatron + shortOfNemesis, random));

      // Then what the nemesis' encounter wants as well
      foreach (CardType t in beaten.ExtraOffer.Select(cards.FindByNameNoThrow)
          .Where(t => t != null && !offer.Contains(t))) {
        // Extra offers skip the patron-card check, so the patron's own card can come through here.
        if (!HoldsLegend(road, t)) {
          offer.Add(t);
        }
      }

      // Ids are returned in offer order, and extra offers come last.
      return offer.Select(t => t.Id).ToList();
    }

    /// <summary>The land's merchant scrolls and the cards of its encounters and elites.</summary>
    public IEnumerable<CardType> LandScrolls(LandDef land) {
      if (land == null) {
        return Enumerable.Empty<CardType>();
      }
      // Encounter and elite decks are flattened and distinct, so a card several decks share is
      // offered at most once from here.
      return land.MerchantScrolls.Concat(land.Encounters.Concat(land.Elites).SelectMany(e => e.Deck))
          .Select(cards.FindByNameNoThrow).Where(t => t != null).Distinct().OrderBy(t => t.Id).ToList();
    }

    /// <summary>The patron's listed cards, or else every public card of his faction.</summary>
    public IEnumerable<CardType> PatronPool(PatronDef patron) {
      if (patron == null) {
        throw new ArgumentNullException(nameof(patron));
      }
      // A listed pool is taken as it stands, legends and all; only the faction fallback filters
      // out legends and the patron's card.
      return patron.Pool != null
          ? patron.Pool.Select(cards.FindByNameNoThrow).Where(t => t != null).Distinct().OrderBy(t => t.Id).ToList()
          : cards.All
              .Where(t => t.Public && !t.IsInDevelopment && t.Color() == patron.Faction && !IsLegend(t) && t.Name != patron.Card)
              .OrderBy(t => t.Id).ToList();
    }

    /// <summary>
    /// A card with the 'Unique' rule.
    /// </summary>
    public static bool IsLegend(CardType card) {
      return card != null && card.HasRule("Unique");
    }

    /// <summary>
    /// Expects a non-null card; callers drop unknown names first.
    /// </summary>
    private static bool Offerable(Road road, PatronDef patron, CardType t) {
      return t.Name != patron.Card && !HoldsLegend(road, t);
    }

    // A legend the road's deck already holds isn't offered again.
    private static bool HoldsLegend(Road road, CardType t) {
      return IsLegend(t) && road.Deck.Contains(t.Id);
    }

    /// <summary>
    /// Draws up to n distinct cards at random; all copies of a drawn card
    /// go with it.
    /// </summary>
    public static List<CardType> DrawByCopies(IList<CardType> copies, int n, JavaRandom random) {
      if (copies == null) {
        throw new ArgumentNullException(nameof(copies));
      }
      if (random == null) {
        throw new ArgumentNullException(nameof(random));
      }
      List<CardType> work = new List<CardType>(copies);
      List<CardType> picked = new List<CardType>();
      // A negative or zero n gives an empty list; the loop also stops once every distinct card is
      // drawn.
      while (picked.Count < n && work.Count > 0) {
        CardType card = work[random.NextInt(work.Count)];
        picked.Add(card);
        // With copies [A, A, B] and n 2, drawing A removes both A entries, so B is the only card
        // left to draw.
        work.RemoveAll(t => t.Id == card.Id); // all copies go together
      }
      return picked;
    }

    /// <summary>
    /// The n cards from the pool closest to the deck: highest kinship first,
    /// at random within each kinship.
    /// </summary>
    public static List<CardType> MostLike(IList<CardType> pool, IList<CardType> deck, int n, JavaRandom random) {
      if (pool == null) {
        throw new ArgumentNullException(nameof(pool));
      }
      if (deck == null) {
        throw new ArgumentNullException(nameof(deck));
      }
      List<CardType> picked = new List<CardType>();
      // Grouping after ordering by id keeps every kinship group in id order, so the same seed
      // gives the same draw.
      foreach (var group in pool.OrderBy(t => t.Id).GroupBy(t => Kinship(t, deck)).OrderByDescending(g => g.Key)) {
        // Once n is reached the later groups ask for zero and add nothing.
        picked.AddRange(Draw(group.ToList(), n - picked.Count, random));
      }
      return picked;
    }

    /// <summary>
    /// 2 for a subtype shared with the deck, else 1 for the same kind with
    /// total cost within 1, else 0.
    /// </summary>
    public static int Kinship(CardType card, IList<CardType> deck) {
      if (card == null) {
        throw new ArgumentNullException(nameof(card));
      }
      if (deck == null) {
        throw new ArgumentNullException(nameof(deck));
      }
      // A shared subtype wins even when kind and cost differ.
      if (deck.Any(t => t.SubTypeSet.Overlaps(card.SubTypeSet))) {
        return 2;
      }
      // Cost sums all four resources; a 3-cost card against a 4-cost card of the same kind gives
      // 1, against a 5-cost card 0.
      return deck.Any(t => t.Kind == card.Kind && Math.Abs(Cost(t) - Cost(card)) <= 1) ? 1 : 0;
    }

    private static int Cost(CardType t) {
      return t.CostDecay + t.CostOrder + t.CostEnergy + t.CostGrowth;
    }

    /// <summary>
    /// Draws up to n entries at random, without putting any back.
    /// </summary>
    public static List<CardType> Draw(IList<CardType> from, int n, JavaRandom random) {
      if (from == null) {
        throw new ArgumentNullException(nameof(from));
      }
      if (random == null) {
        throw new ArgumentNullException(nameof(random));
      }
      List<CardType> work = new List<CardType>(from);
      List<CardType> picked = new List<CardType>();
      // Removing the drawn entry keeps repeats out, but equal entries in the input can each be
      // drawn.
      while (picked.Count < n && work.Count > 0) {
        int pick = random.NextInt(work.Count);
        picked.Add(work[pick]);
        work.RemoveAt(pick);
      }
      return picked;
    }
  }
}
