/*
 * Builds an enchantment's display info by resolving each of its rules to a name and a description.
 * The names are joined with commas and the descriptions with spaces.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
public static class EnchantmentUtil {
    public static EnchantmentInfo BuildSelfInfo(EnchantmentRule enchantment) => BuildInfo(enchantment, new List<Rule> { enchantment });

    public static EnchantmentInfo BuildInfo(EnchantmentRule enchantment) => BuildInfo(enchantment, enchantment.Rules().Rules());

    public static EnchantmentInfo BuildInfo(EnchantmentRule enchantment, List<Rule> rules)
    {
        var names = "";
        var descriptions = "";
        foreach (var rule in rules)
        {
            GetInfo(enchantment, rule, out string name, out string desc);
            names = AddTo(names, name, ",");
            descriptions = AddTo(descriptions, desc, " ");
        }
        return new EnchantmentInfo(names, descriptions, enchantment.GetEnchantmentType());
    }

    /// <summary>
    /// Falls back to the rule id and a placeholder text when the enchantment has no game or the
    /// rule has no desc. Each string gets its own DescBuilder, since a builder rejects a key that
    /// is set twice.
    /// </summary>
    private static void GetInfo(EnchantmentRule enchantment, Rule rule, out string name, out string desc)
    {
        string id = rule.Id();
        RuleDesc ruleDesc = enchantment.Game?.Cards.FindRuleDesc(id);
        if (ruleDesc == null) { name = id; desc = "Missing desc for " + id; return; }

        name = new DescBuilder().Rule(rule).Replace(ruleDesc.DisplayName());
        desc = new DescBuilder().Rule(rule).CardType(enchantment.Unit().Card.Type).Replace(ruleDesc.Description);
    }

    /// <summary>
    /// Drops the separator when either side is empty: "" and "B" give "B", while "A" and "B" give
    /// "A,B" with a comma.
    /// </summary>
    private static string AddTo(string description, string toAdd, string separator)
    {
        if (description.Length == 0)
            return toAdd;
        if (toAdd.Length == 0)
            return description;
        return description + separator + toAdd;
    }
}
}
