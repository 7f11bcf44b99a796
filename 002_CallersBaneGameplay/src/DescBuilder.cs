/*
 * Expands ${KEY} tags in description text. Values set on one builder, directly or by a rule
 * through SetDescArgs, are substituted first; then come the shared keyword texts, which the static
 * constructor registers once.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
public class DescBuilder {

    /// <summary>
    /// Shared by all builders and filled only by the static constructor; each entry holds the
    /// finished ${KEY} tag.
    /// </summary>
    private static readonly List<KeyValuePair<string, string>> keywords = new List<KeyValuePair<string, string>>();
    static DescBuilder()
    {
        Register("MOVE", "Move");
        Register("AP", "Attack");
        Register("HP", "Health");
        Register("CD", "Countdown");
        Register("ENERGY", "Energy");
        Register("ORDER", "Order");
        Register("GROWTH", "Growth");
        Register("DECAY", "Decay");
        Register("WILD", "Wild");
        Register("DOMINION", "Dominion effects are active as long as at least one opponent idol is down.");
        Register("RESONANCE", "Resonance effects are triggered when you play a spell.");
        Register("SURGE", "When this spell is cast, all remaining resources of its type are spent. The surge value (X) is equal to the amount spent.");
        Register("PILLAGE", "The pillage effect is triggered when this unit deals damage to an idol during combat.");
    }
    private static string MakeTag(string key) => "${" + key + "}";
    private static void Register(string key, string value) => keywords.Add(new KeyValuePair<string, string>(MakeTag(key), value));

    private readonly List<KeyValuePair<string, string>> keyVal = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Prefers the card type's "name" tag over its Name.
    /// </summary>
    public DescBuilder CardType(CardType ct) => Name(ct.Tags.TryGetValue("name", out string name) ? name : ct.Name);

    public DescBuilder Rule(RuleSpec rule) => Rule(RuleFactory.CreateRule(rule));
    public DescBuilder Rule(Rule rule)
    {
        if (rule == null) // allows chaining this call after a .Find...ById
            return this;
        // The rule adds its own values through the builder's setters, so passing two rules that
        // set the same key throws.
        rule.SetDescArgs(this);
        return this;
    }

    public DescBuilder SignedAmount(int amount) => Set("AMOUNT", Signed(amount));
    public DescBuilder Amount(int amount) => Set("AMOUNT", IntegerToString(amount));
    /// <summary>
    /// int.MaxValue is shown as ∞.
    /// </summary>
    private static string IntegerToString(int amount) => amount == int.MaxValue ? "∞" : amount.ToString();
    public DescBuilder Name(string val) => Set("NAME", val);

    public DescBuilder Resource(ResourceType type)
    {
        // Lower-cases the enum name, then upper-cases its first letter, so a name in all capitals
        // keeps only its leading capital.
        string val = type.ToString().ToLowerInvariant();
        return Set("RES", val.Length == 0 ? val : char.ToUpperInvariant(val[0]) + val.Substring(1));
    }

    /// <summary>
    /// Throws when the key was already set on this builder, so calling both Amount and SignedAmount
    /// on one builder fails, since both set AMOUNT.
    /// </summary>
    public DescBuilder Set(string keyName, string val)
    {
        var key = MakeTag(keyName);
        foreach (var pair in keyVal)
            if (pair.Key == key)
                throw new InvalidOperationException("Trying to set the same desc builder key more than once: " + keyName);

        keyVal.Add(new KeyValuePair<string, string>(key, val));
        return this;
    }

    public string Replace(string description)
    {
        foreach (var entry in keyVal) // first replace the tags of A) rule args, then B) keywords, in case a tag needs to use a keyword in it
            description = ReplaceAll(description, entry.Key, entry.Value);

        foreach (var entry in keywords)
            description = ReplaceAll(description, entry.Key, entry.Value);
        return description;
    }

    /// <summary>
    /// A null text or a null value leaves the text unchanged, so a tag whose value is null stays in
    /// the output.
    /// </summary>
    private static string ReplaceAll(string text, string search, string replacement)
        => text != null && replacement != null ? text.Replace(search, replacement) : text;

    /// <summary>
    /// Only positive finite amounts get a plus sign: 3 gives "+3", 0 gives "0", -2 gives "-2", and
    /// int.MaxValue gives "∞".
    /// </summary>
    public static string Signed(int amount) => amount <= 0 || amount == int.MaxValue ? IntegerToString(amount) : "+" + IntegerToString(amount);
}
}
