using System;
using System.Collections.Generic;

/// <summary>
/// The deck builder's search: terms "key:value" as the filter dropdown writes them (DeckFilterQuery), every one of
/// which a scroll must meet to be shown. Text keys match a part of the text in any case: any (name, kind, sub types,
/// text or flavour), d (text), t (kind or sub types), fl (flavour). Number keys take "3" for exactly 3 and "3+" for 3
/// or more: c (whole cost), ap, hp and cd (countdown) of creatures and structures, l (tier, 1 for the first level).
/// r takes common, uncommon or rare.
/// </summary>
public class CardFilter {
    private static readonly string[] Rarities = { "common", "uncommon", "rare" };
    private readonly List<KeyValuePair<string, string>> terms = new List<KeyValuePair<string, string>>();

    public CardFilter(string search) {
        foreach (string term in (search ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
            int colon = term.IndexOf(':');
            if (colon > 0) {
                terms.Add(new KeyValuePair<string, string>(term.Substring(0, colon).ToLowerInvariant(), term.Substring(colon + 1)));
            }
        }
    }

    public bool isIncluded(Card card) {
        foreach (KeyValuePair<string, string> term in terms) {
            if (!meets(card, term.Key, term.Value)) {
                return false;
            }
        }
        return true;
    }

    private static bool meets(Card card, string key, string value) {
        CardType type = card.getCardType();
        bool unit = type.kind == CardType.Kind.CREATURE || type.kind == CardType.Kind.STRUCTURE;
        switch (key) {
            case "any": return has(type.name, value) || has(type.kind.ToString(), value) || has(type.subTypesStr, value)
                || has(type.description, value) || has(type.flavor, value);
            case "d": return has(type.description, value);
            case "t": return has(type.kind.ToString(), value) || has(type.subTypesStr, value);
            case "fl": return has(type.flavor, value);
            case "r": return type.rarity >= 0 && type.rarity < Rarities.Length && Rarities[type.rarity].Equals(value, StringComparison.OrdinalIgnoreCase);
            case "c": return number(card.getCostTotal(), value);
            case "ap": return unit && number(type.ap, value);
            case "hp": return unit && number(type.hp, value);
            case "cd": return unit && number(type.ac, value);
            case "l": return number(card.level + 1, value);
            default: return false;
        }
    }

    private static bool has(string text, string part) {
        return text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool number(int actual, string value) {
        bool orMore = value.EndsWith("+", StringComparison.Ordinal);
        int wanted;
        if (!int.TryParse(orMore ? value.Substring(0, value.Length - 1) : value, out wanted)) {
            return false;
        }
        return orMore ? actual >= wanted : actual == wanted;
    }
}
