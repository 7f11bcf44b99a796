using System.Collections.Generic;
using System.Linq;
using CallersBane.Gameplay;

namespace CallersBane.Server.Campaign {
/**
 * The numbers a road is played by: the AI difficulty as a road goes on, the gold a battle stop pays,
 * how stops are dealt and the prices the shops charge.
 */
public sealed class CampaignRules {
    /** The tiers a road moves through, in order; the last of them holds once reached. */
    public System.Collections.Generic.IReadOnlyList<AiDifficulty> Tiers { get; set; }

    /** Wins per tier step; below 1 counts as 1. */
    public int TierEvery { get; set; }

    /// <summary>
    /// Extra tiers added on top of the win-based tier; DifficultyAfter clamps the sum to the last
    /// tier.
    /// </summary>
    public int LegendTiersAhead { get; set; }

    /** The weight each kind of stop is dealt with. */
    public System.Collections.Generic.IReadOnlyDictionary<StopKind, int> Weights { get; set; }

    /** The gold earned from beating a battle of each kind. */
    public System.Collections.Generic.IReadOnlyDictionary<StopKind, int> Gold { get; set; }

    /** The gold a road starts with. */
    public int StartGold { get; set; }

    /// <summary>
    /// How much a camp stop mends.
    /// </summary>
    public int CampMend { get; set; }

    public int TownMend { get; set; }
    public int OfferFromOpponent { get; set; }
    public int OfferFromLand { get; set; }
    public int OfferRandom { get; set; }

    public int OfferFromPatron { get; set; }

    /** How many copies the merchant stocks by rarity, index 0 to 3 (common, uncommon, rare, mythic). */
    public System.Collections.Generic.IReadOnlyList<int> MerchantCopies { get; set; }

    /** The ranges the copies are rolled from: between the first and the last entry of each list. */
    public System.Collections.Generic.IReadOnlyList<int> PickCopies { get; set; }
    /// <summary>
    /// Rolled the same way as PickCopies, between its first and last entry.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<int> BattleIdols { get; set; }

    /** How many scrolls a merchant sells. */
    public int MerchantScrolls { get; set; }

    /** How many relics the merchant sells. */
    public int MerchantRelics { get; set; }

    /** What a scroll costs by rarity, index 0 to 3 (common, uncommon, rare, mythic). */
    public System.Collections.Generic.IReadOnlyList<int> ScrollPrices { get; set; }

    /** What a relic costs. */
    public int RelicPrice { get; set; }

    public string Roamer { get; set; }

    public int LegendJoinCopies { get; set; }

    public int GiftRelics { get; set; }

    public int MendPrice { get; set; }

    public int MendAmount { get; set; }

    public int TransformPrice { get; set; }
    public System.Collections.Generic.IReadOnlyList<int> TransformOdds { get; set; }

    public int FinalOpponentUnits { get; set; }
    public int KeepScrolls { get; set; }
    public int RevealRadius { get; set; }

    public int EndGoldPerWin { get; set; }
    public int EndGoldPerGoal { get; set; }
    public int EndGoldFulfilled { get; set; }

    /** The difficulty after any number of wins; never off the end of the list. */
    public AiDifficulty DifficultyAfter(int wins, int ahead = 0) {
        // With TierEvery 3, wins 7 and ahead 1, the index is 7/3+1 = 3, clamped to Tiers.Count-1;
        // a negative sum gives 0. An empty Tiers list throws.
        return Tiers[System.Math.Max(0, System.Math.Min(Tiers.Count - 1, wins / System.Math.Max(1, TierEvery) + ahead))];
    }

    /** The gold a battle of this kind is worth; 0 for a kind with no entry. */
    public int GoldFor(StopKind kind) {
        return Gold.TryGetValue(kind, out int g) ? g : 0;
    }

    /** The price by rarity; a rarity beyond the list is the last one's. */
    public int PriceOf(int rarity) {
        // Rarity is clamped into the list, so rarity 9 with four prices costs the mythic price,
        // and a negative rarity costs the common price.
        return ScrollPrices[System.Math.Max(0, System.Math.Min(ScrollPrices.Count - 1, rarity))];
    }

    /** The copies a card of this rarity gets from the merchant; a rarity beyond the list is the last one's. */
    public int CopiesOf(int rarity) {
        return MerchantCopies[System.Math.Max(0, System.Math.Min(MerchantCopies.Count - 1, rarity))];
    }

    /** A battle's offer: rolled between the list's first and last entry. */
    public int RollPickCopies(JavaRandom random) {
        return Roll(PickCopies, random);
    }

    public int RollBattleIdol(JavaRandom random) {
        return Roll(BattleIdols, random);
    }

    /// <summary>
    /// Only the first and last entries count; middle entries are ignored. For {2, 5} the result
    /// lies in 2..5. When high is below low the width falls back to 1, which always gives low. An
    /// empty list throws.
    /// </summary>
    private static int Roll(System.Collections.Generic.IReadOnlyList<int> range, JavaRandom random) {
        if (random == null) {
            throw new System.ArgumentNullException(nameof(random));
        }
        int low = range[0];
        int high = range[range.Count - 1];
        return low + random.NextInt(System.Math.Max(1, high - low + 1));
    }

    /** The weight a kind is dealt with; 0 for a kind with no entry. */
    public int WeightOf(StopKind kind) {
        return Weights.TryGetValue(kind, out int w) ? w : 0;
    }

    /** The kinds with a weight above 0, what the stops are dealt from. */
    public System.Collections.Generic.IReadOnlyList<StopKind> DealtKinds() {
        // This fixed order is the order the stops are dealt from; Legend and Final are never in
        // it, whatever their weights.
        return new[] { StopKind.Battle, StopKind.Elite, StopKind.Camp, StopKind.Merchant, StopKind.Tavern, StopKind.Event }
            .Where(k => WeightOf(k) > 0).ToArray();
    }

    /// <summary>
    /// Legend and Final have no default weight, so the dealing never picks them.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyDictionary<StopKind, int> DefaultWeights =
        new System.Collections.Generic.Dictionary<StopKind, int> {
            [StopKind.Battle] = 5, [StopKind.Elite] = 2, [StopKind.Camp] = 2, [StopKind.Merchant] = 2, [StopKind.Tavern] = 3,
        };

    private static readonly System.Collections.Generic.IReadOnlyDictionary<StopKind, int> DefaultGold =
        new System.Collections.Generic.Dictionary<StopKind, int> {
            [StopKind.Battle] = 25, [StopKind.Elite] = 45, [StopKind.Legend] = 70, [StopKind.Final] = 0,
        };
}
}
