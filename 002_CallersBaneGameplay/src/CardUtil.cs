/*
 * Looks up cards by predicate across a player's library and graveyard. Drawing moves the first
 * match into the hand, peeking only returns it, and removal takes a card out of the chosen zones.
 */
using System.Linq;

namespace CallersBane.Gameplay {
public static class CardUtil {
    public delegate bool ICardPredicate(Card card);
    public static readonly ICardPredicate CreaturePredicate = c => c.IsCreature();
    public static readonly ICardPredicate StructurePredicate = c => c.IsStructure();
    public static readonly ICardPredicate EnchantmentPredicate = c => c.IsEnchantment();
    public static ICardPredicate SubTypePredicate(SubType subType) => c => c.IsSubType(subType); // cache this to reduce GC

    public static bool DrawNextCreature(Player player) => DrawNextOf(player, CreaturePredicate);
    public static bool DrawNextStructure(Player player) => DrawNextOf(player, StructurePredicate);
    public static bool DrawNextEnchantment(Player player) => DrawNextOf(player, EnchantmentPredicate);

    /// <summary>
    /// Searches the library in its stored order first, and only then the graveyard in GetShuffled
    /// order. Returns false, leaving the hand unchanged, when neither zone holds a match.
    /// </summary>
    public static bool DrawNextOf(Player player, ICardPredicate predicate)
    {
        foreach (Card next in player.Library.Cards.ToList()) // ToList to avoid concurrent modification
            if (predicate(next))
            {
                player.Hand.AddCard(player.Library.Remove(next));
                return true;
            }

        foreach (Card next in player.Graveyard.GetShuffled())
            if (predicate(next))
            {
                player.Hand.AddCard(player.Graveyard.Remove(next));
                return true;
            }
        return false;
    }

    /// <summary>
    /// Returns null when neither zone has a match; the returned card stays where it is.
    /// </summary>
    public static Card GetNextOf(Player player, ICardPredicate predicate)
    {
        foreach (Card next in player.Library.Cards) // same as DrawNextOf, except it only returns a Card
            if (predicate(next))
                return next;

        foreach (Card next in player.Graveyard.GetShuffled())
            if (predicate(next))
                return next;
        return null;
    }

    /// <summary>
    /// The library flag covers the graveyard too. Zones are checked in the order graveyard,
    /// library, hand, and only the first one holding the card loses it. Example: with both flags
    /// set and the card in both the graveyard and the hand, only the graveyard copy is removed.
    /// </summary>
    public static bool RemoveCardFrom(Player player, Card card, bool hand, bool library)
    {
        if (!hand && !library)
            throw new IllegalActionException("hand or library must be true");

        if (library && player.Graveyard.Contains(card))
        {
            player.Graveyard.Remove(card);
            return true;
        }
        if (library && player.Library.Contains(card))
        {
            player.Library.Remove(card);
            return true;
        }
        if (hand && player.Hand.Contains(card))
        {
            player.Hand.Remove(card);
            return true;
        }
        return false;
    }
}
}
