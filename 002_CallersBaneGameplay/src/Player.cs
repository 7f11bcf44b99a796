/*
 * Holds one side's state: its source deck, library, hand, graveyard and board, two resource pools,
 * cost offsets, persistent rules, and counters for timeouts, surrender and a tier reward
 * multiplier. Cards move between zones through DrawCards, MoveCardToHand and Mulligan, and
 * RemoveRule sends non-token rule cards to the graveyard. Game is attached after construction
 * through SetGame; drawing, mulligan and sift cards read it, so it must be set first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay;

public class Player
{
    public readonly PlayerColor Color;

    public readonly int ProfileId;

    public readonly Deck Deck;

    public readonly IReadOnlyCollection<ResourceType> DeckResources;

    public readonly CardStack Library;
    public readonly Hand Hand = new Hand();

    public readonly CardStack Graveyard = new CardStack();

    public readonly Board Board;

    public readonly Resources Available;
    public readonly Resources Output;

    private readonly CostOffsets costs = new CostOffsets();

    private readonly List<PersistentRule> rules = new List<PersistentRule>();

    public bool IsMulliganAllowed { get; private set; } = true;

    private int timeoutCounter;

    private Surrender.SurrenderState surrenderState;

    private float tierRewardMultiplier;

    public const float MAX_TIER_REWARD_MULTIPLIER = 0.5f;

    public static readonly float[] TierRewardMultiplierDelta = { 0.025f, 0.05f, 0.1f, 0.1f, 0.1f };

    /// <summary>
    /// Starts true, so HandleDrawnCards grants no tier credit until something sets this false.
    /// </summary>
    public bool IsRobotOrSystemProfile = true;

    public Game Game { get; private set; }

    /// <summary>
    /// Any non-default surrender state counts as surrendered.
    /// </summary>
    public bool HasSurrendered => surrenderState != 0;

    /// <summary>
    /// Both resource pools start as WildPermanentResources.
    /// </summary>
    public Player(int profileId, Deck deck, PlayerColor color)
        : this(profileId, deck, color, new WildPermanentResources(), new WildPermanentResources())
    {
    }

    public Player(int profileId, Deck deck, PlayerColor color, Resources available, Resources output)
    {
        ProfileId = profileId;
        Color = color;
        Board = new Board(this, color);
        Deck = deck;
        DeckResources = deck.GetResources();
        Library = new CardStack(deck.GetCards());
        Available = available;
        Output = output;
    }

    public Player(Game game, PlayerColor color, int profileId, IReadOnlyList<Card> deck)
        : this(profileId, new Deck(deck), color)
    {
        SetGame(game);
    }

    internal void SetGame(Game game)
    {
        Game = game;
    }

    public virtual List<Effect> DrawCards(int n)
    {
        var infos = new List<Effect>();
        // A draw larger than the library first shuffles the whole graveyard into it; with library
        // 2, graveyard 5 and n 3, three cards are drawn from seven.
        if (n > Library.Count)
        {
            Graveyard.Shuffle();
            Library.Push(Graveyard.Pop(Graveyard.Count));
        }

        // Nothing is ever added to infos here, so callers get an empty list back.
        if (Library.IsEmpty) return infos;

        // n is capped at the library size, so a short library gives up what it has.
        n = Math.Min(n, Library.Count);
        var drawn = Library.Pop(n);
        Hand.AddCards(drawn);
        HandleDrawnCards(drawn);
        return infos;
    }

    /// <summary>
    /// Records drawn cards in the player stats and the platform, and credits the tier reward multiplier.
    ///
    /// Skipped in simulations.
    /// </summary>
    public void HandleDrawnCards(IEnumerable<Card> cards)
    {
        var game = Game;
        if (game.IsSimulation) return;

        foreach (var card in cards)
        {
            PlayerStatsRegistry.Get(game, this).DrawCard(card);
            game.Platform?.CardDrawn(game, this, card);
        }

        // Credit goes only to non-robot profiles. Each level 2 card adds the delta for its rarity,
        // which indexes the five-entry table, and the total is capped at 0.5; from 0.45, a delta
        // of 0.1 gives 0.5.
        if (!IsRobotOrSystemProfile && tierRewardMultiplier < 1f)
            foreach (var card in cards)
                if (card.Level == 2)
                {
                    var delta = TierRewardMultiplierDelta[card.Type.Rarity];
                    tierRewardMultiplier = Math.Min(MAX_TIER_REWARD_MULTIPLIER, tierRewardMultiplier + delta);
                }
    }

    /// <summary>
    /// A multiplier in the range [0, 0.5].
    /// </summary>
    public float TierRewardMultiplier() => tierRewardMultiplier;

    public int IncreaseTimeoutCounter() => ++timeoutCounter;

    public void ResetTimeoutCounter() => timeoutCounter = 0;

    public int TimeoutCounter => timeoutCounter;

    public void SetSurrender(Surrender.SurrenderState state) => surrenderState = state;

    public Surrender.SurrenderState GetSurrenderState() => surrenderState;

    public List<Card> SiftCards() => Game.SiftCardsFor(this);

    public void ResetResources()
    {
        // Available is refilled from Output on each call, and converted wild is cleared.
        Available.Set(Output);
        Available.ClearConvertedWild();
    }

    public CostOffsets Costs() => costs;

    /// <summary>
    /// Affordability is checked against the type's cost after this player's offsets.
    /// </summary>
    public bool CanAfford(Card card) => Available.CanAfford(costs.Get(card));

    public void MoveCardToHand(Card card)
    {
        // The card is taken from the graveyard first, then the library; a card already in hand is
        // not added twice, and a card found nowhere is added as new.
        if (Graveyard.Contains(card))
        {
            Graveyard.Remove(card);
            Hand.AddCard(card);
        }
        else if (Library.Contains(card))
        {
            Library.Remove(card);
            Hand.AddCard(card);
        }
        else if (!Hand.Contains(card))
        {
            Hand.AddCard(card);
        }
    }

    public void DisableMulligan(List<Effect> effects)
    {
        // Returning early here means MulliganDisabled is emitted at most once.
        if (!IsMulliganAllowed) return;
        IsMulliganAllowed = false;
        effects.Add(new MulliganDisabled(Color));
    }

    public List<Effect> Mulligan()
    {
        if (!IsMulliganAllowed)
            throw new IllegalActionException("Mulligan is not allowed.");

        // The new hand keeps the old hand's size, and is drawn from a library rebuilt from the
        // full deck and shuffled after the graveyard is cleared.
        var n = Hand.Count;
        Game.Platform?.Mulligan(Game, this);
        Graveyard.Clear();
        Hand.Clear();
        Library.SetCards(Deck.GetCards());
        Library.Shuffle();
        return DrawCards(n);
    }

    public bool AddRule(PersistentRule rule)
    {
        // Rules match by exact runtime type. On a match the incoming rule's rounds go to
        // ModifyRoundsLeft on the existing rule, and the incoming rule goes through RemoveRule,
        // which calls its OnRemove and sends its card to the graveyard unless it is a token.
        // Returns true only when the rule was newly added.
        var existed = rules.FirstOrDefault(r => r.GetType() == rule.GetType());
        if (existed != null)
        {
            existed.ModifyRoundsLeft(rule.GetRoundsLeft());
            RemoveRule(rule);
        }
        else
        {
            rules.Add(rule);
        }

        return existed == null;
    }

    public void RemoveRule(PersistentRule rule)
    {
        rule.OnRemove();
        rules.Remove(rule);
        if (!rule.Card().IsToken()) Graveyard.Push(rule.Card());
    }

    /// <summary>
    /// Returns a copy, which lets RemoveRules remove rules while iterating.
    /// </summary>
    public List<PersistentRule> Rules() => new List<PersistentRule>(rules);

    public void RemoveRules()
    {
        foreach (var r in Rules()) RemoveRule(r);
    }

    public List<IRules> AllRules()
    {
        // Board units come first, then each persistent rule's IRules.
        var list = new List<IRules>(Board.Units());
        foreach (var r in rules) list.Add(r.GetRules());
        return list;
    }

    public UnitFilter UnitFilter() => Board.UnitFilter();

    public TileSet Occupied() => Board.Occupied();

    public List<Unit> Units() => Board.Units();

    /// <summary>
    /// Mutable resource cost offsets player has for building cards. The offsets are tied to card type, not card instance.
    /// </summary>
    public sealed class CostOffsets
    {
        private readonly Dictionary<CardType, int> offsets = new Dictionary<CardType, int>();

        /// <summary>
        /// A missing type starts at diff and later calls accumulate, so -1 then +3 stores 2.
        /// </summary>
        public void Modify(CardType cardType, int diff) => offsets[cardType] = offsets.TryGetValue(cardType, out var existing) ? existing + diff : diff;

        public Resources Get(Card card) => Get(card.Type);

        public Resources Get(CardType cardType)
        {
            var cost = cardType.Cost();
            // The offset is applied through Inc to the resource of the type's own color.
            if (offsets.TryGetValue(cardType, out var diff)) cost.Inc(cardType.Color().Value, diff);
            return cost;
        }

        /// <summary>
        /// Offsets that sum to zero are dropped, and the rest are keyed by type id and sorted by
        /// it.
        /// </summary>
        public List<System.Collections.Generic.KeyValuePair<int, int>> NonZero() =>
            offsets.Where(kv => kv.Value != 0).Select(kv => new System.Collections.Generic.KeyValuePair<int, int>(kv.Key.Id, kv.Value))
                .OrderBy(kv => kv.Key).ToList();
    }
}
