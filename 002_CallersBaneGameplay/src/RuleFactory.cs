/*
 * Builds rule objects from specs that give a rule name and its arguments as strings. Names are
 * resolved ignoring case, through a registry of concrete, non-nested Rule types found by
 * reflection in Rule's assembly. NewInstance picks a constructor by parsing each argument into
 * typed candidates and scoring how early in each list a fitting candidate sits. The per-card
 * helpers filter the created rules by kind, initialize them for the game, player or unit, and
 * either fill a RuleContainer or return the single tile-selection rule a card is played through.
 * An argument that parses as one rule spec is itself built into a rule, so construction can
 * recurse.
 */
namespace CallersBane.Gameplay {
using System.Collections.Generic;
using System.Globalization; // for CultureInfo
using System.Linq; // for LINQ methods like ToArray(), Select(), etc.
using System.Reflection; // for Constructor members
using System; // for Enum, Array, etc.

using static Util;

public static class RuleFactory {

  /// <summary>
  /// Thrown by GetRuleClass, and so by CreateRules, when a spec names no registered rule; IsKnown
  /// lets callers check first.
  /// </summary>
  public sealed class RuleNotFoundException : System.Exception {
    public RuleNotFoundException(string name)
        : base("Rule class doesn't exist: \'" + name + "\'") { }
  }

  /// <summary>
  /// Filled lazily by Registry and reused by every later lookup.
  /// </summary>
  private static Dictionary<string,Type> registry;

  /** Returns the name that this rule type has in the original Java data. */
  public static string JavaName(Type t) {
    // Only an attribute declared on t itself counts, because inherit is false; without one, the
    // CLR class name is used.
    var a = (RuleNameAttribute)Attribute.GetCustomAttribute(t, typeof(RuleNameAttribute), false);
    return a == null ? t.Name : a.Name;
  }

  /** Returns a map from rule names to concrete leaf rule types. */
  private static Dictionary<string,Type> Registry() {
    if (registry != null) return registry;
    var r = new Dictionary<string,Type>();
    foreach (var t in typeof(Rule).Assembly.GetTypes()) {
      // Abstract types, nested types, non-Rule types and types marked with SetupClassAttribute get
      // no registry entry.
      if (t.IsAbstract || t.IsNested || !typeof(Rule).IsAssignableFrom(t) ||
          Attribute.IsDefined(t, typeof(SetupClassAttribute), false)) {
        continue;
      }
      var name = JavaName(t).ToLowerInvariant();
      // Keys are lowercased, so two types whose names differ only in case collide and abort the
      // whole build.
      if (r.ContainsKey(name)) {
        throw new InvalidOperationException("Class name collision: " + t.FullName +
                                            " vs " + r[name].FullName);
      }
      r[name] = t;
    }
    // The cache is stored only after the scan completes, so a collision leaves it null and the
    // next call rescans.
    return registry = r;
  }

  public static Type GetRuleClass(string name) {
    // Lookup ignores case; an unknown name throws instead of returning null.
    if (!Registry().TryGetValue(name.ToLowerInvariant(), out Type c)) {
      throw new RuleNotFoundException(name);
    }
    return c;
  }

  /** Returns whether class `t` has a JavaName or a ancestor-of-the-class-or-self has a JavaName
   * matching `javaName`.
   */
  public static bool IsSubclassOrSame(Type t, string javaName) {
    // Walks t and its base types, stopping before object; unlike registry lookups, this comparison
    // is case-sensitive.
    for (var s = t; s != null && s != typeof(object); s = s.BaseType) {
      if (JavaName(s) == javaName) return true;
    }
    return false;
  }

  public static bool IsKnown(string name) => Registry().ContainsKey(name.ToLowerInvariant());

  /// <summary>
  /// A card type with no rules counts as supported, since All over an empty sequence is true.
  /// </summary>
  public static bool Supports(CardType t) => t.Rules.All(r => IsKnown(r.Name));

  public static SelectableTileRule CreateSelectableTileRuleFor(Game game, Card card) {
    var srs = CreateSelectableTileRulesFor(game, card);
    // A unit card with no selection rule of its own falls back to UnitPlacementRule; it is built
    // directly rather than by the factory, so it is initialized here.
    if (card.IsUnit() && srs.Count == 0) {
      var r = new UnitPlacementRule();
      r.Init(game, game.ActivePlayer, game.PassivePlayer, card);
      srs.Add(r);
    }
    // If this assertion fails, it means we are missing an ability for some card
    if (srs.Count != 1) {
      throw new InvalidOperationException(
          "Should have exactly one SelectableTileRule: " + card.Type.Name);
    }
    return srs[0];
  }

  private static List<SelectableTileRule> CreateSelectableTileRulesFor(Game game, Card card) {
    var rules = new List<SelectableTileRule>();
    var r = CreateRules<SelectableTileRule>(card.GetRules(), game);
    // For a unit, selection rules that are also ability or enchantment rules are skipped; for an
    // enchantment or a spell, a selection rule of any other kind throws.
    foreach (var rule in r) {
      // Make sure that each type of card only has the matching rule types added to it here
      if (card.IsUnit() && (rule is AbilityRule || rule is EnchantmentRule)) continue;
      if (card.IsEnchantment() && !(rule is EnchantmentRule)) {
        throw new InvalidOperationException("Db/package inconsistency for rule " + rule);
      }
      if (card.IsSpell() && !(rule is SpellRule)) {
        throw new InvalidOperationException("Db/package inconsistency for rule " + rule);
      }
      // Selection rules act for the active player against the passive one.
      rule.Init(game, game.ActivePlayer, game.PassivePlayer, card);
      rules.Add(rule);
    }
    return rules;
  }

  /// <summary>
  /// Each kind comes from its own CreateRules call over the same specs, so a type that fits two
  /// kinds yields two separate instances. Rules are added in the order abilities, events, phases,
  /// game rules, modifiers, which is also the order the turn callbacks run in.
  /// </summary>
  public static RuleContainer CreateRulesFor(Game game, Card card, Unit unit) {
    var rules = new RuleContainer(game);
    var abilityRules = CreateAbilityRulesFor(game, card, unit);
    foreach (AbilityRule rule in abilityRules) {
      rules.Add(rule);
    }
    var r = CreateRules<EventRule>(card.GetRules(), game);
    foreach (EventRule rule in r) {
      rule.Init(unit);
      rules.Add(rule);
    }
    var r2 = CreateRules<PhaseRule>(card.GetRules(), game);
    foreach (PhaseRule rule in r2) {
      rule.Init(unit);
      rules.Add(rule);
    }
    // Game rules are added with no Init step.
    foreach (GameRule rule in CreateRules<GameRule>(card.GetRules(), game)) {
      rules.Add(rule);
    }
    var r3 = CreateRules<ModifierRule>(card.GetRules(), game);
    foreach (ModifierRule rule in r3) {
      rule.Init(game, unit);
      rules.Add(rule);
    }
    return rules;
  }

  private static List<AbilityRule> CreateAbilityRulesFor(Game game, Card card, Unit unit) {
    var rules = CreateRules<AbilityRule>(card.GetRules(), game);
    // Every unit card gets a Move ability; Move(0) is added only when the specs contain no Move.
    if (card.IsUnit() && !rules.OfType<Move>().Any()) rules.Add(new Move(0));
    foreach (var rule in rules) {
      rule.InitAbilityRule(unit.Player(), GameUtil.OpponentFor(unit), unit);
    }
    return rules;
  }

  public static List<EnchantmentRule> CreateEnchantmentRulesFor(Game game, Unit unit) {
    return CreateRules<EnchantmentRule>(unit.Card.GetRules(), game);
  }

  /** Create a single rule. */
  public static Rule CreateRule(RuleSpec spec) => (Rule)NewInstance(spec.Name, spec.Args);

  /** Create a list of rules. */
  public static List<T> CreateRules<T>(IEnumerable<RuleSpec> specs, Game game) where T : class {
    var rules = new List<T>();
    // A null spec list yields an empty list.
    if (specs == null) return rules;
    foreach (var spec in specs) {
      // The class is resolved before the type filter, so an unknown name throws even for a spec
      // that would not have matched T.
      var cls = GetRuleClass(spec.Name);
      if (typeof(T).IsAssignableFrom(cls)) {
        // NewInstance returns null when no constructor fits, which is reported here as an error
        // naming the spec.
        Rule r = (Rule)NewInstance(spec.Name, spec.Args) ??
            throw new InvalidOperationException("Could not create rule " + spec);
        r.Game = game;
        rules.Add((T)(object)r);
      }
    }
    return rules;
  }

  private static object NewInstance(string name, IReadOnlyList<string> args) {
    // Unknown names give null, and each caller decides whether that is an error.
    if (!Registry().TryGetValue(name.ToLowerInvariant(), out var cls)) return null;
    // Get all constructors, sorted by declaration order:
    var ctors = cls.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic |
                                    BindingFlags.Instance).OrderBy(c => c.MetadataToken).ToArray();
    // For each constructor, we extract arguments matching parameters and score them:
    var argData = args.Select(GetTypeMatches).ToList();
    // Lower fitness is better; int.MaxValue means no constructor has matched yet.
    var bestFitness = int.MaxValue;
    ConstructorInfo matched = null;
    List<TypeValue> extractedArgs = null;
    // A later constructor replaces the best only with a strictly lower score, so on a tie the
    // earlier-declared one wins.
    foreach (var ctor in ctors) {
      var values = new List<TypeValue>();
      var fitness = Fitness(ctor.GetParameters().Select(p => p.ParameterType).ToArray(), argData,
                            values);
      if (fitness >= 0 && fitness < bestFitness) {
        bestFitness = fitness;
        extractedArgs = values;
        matched = ctor;
      }
    }
    if (matched == null) return null;
    // An exception thrown inside the constructor is rethrown with the rule class name, keeping the
    // original as its inner exception.
    try {
      return matched.Invoke(extractedArgs.Select(v => v.Value).ToArray());
    } catch (TargetInvocationException e) {
      throw new InvalidOperationException("Could not create instance: " + cls.Name, e.InnerException);
    }
  }

  /// <summary>
  /// Any trailing array parameter is treated as varargs.
  /// </summary>
  private static bool IsVarArgsLike(Type[] p) =>
      p.Length >= 1 && p[p.Length - 1].IsArray;

  /// <summary>
  /// Despite its name, this also rejects too many arguments: without a trailing array the counts
  /// must be equal, and with one there must be at least one fewer argument than parameters.
  /// Example: parameters (int, X[]) pass with 1 or 3 arguments and fail with 0.
  /// </summary>
  private static bool IsTooFewArguments(Type[] p, int argumentCount) {
    if (p.Length == argumentCount) return false;
    return !IsVarArgsLike(p) || (p.Length > (argumentCount + 1));
  }

  private static int Fitness(Type[] parameters, List<TypeValues> args,
                             List<TypeValue> outArgs) {
    if (IsTooFewArguments(parameters, args.Count)) return -1; // Constructor can't possibly work.
    bool parametersHaveVarArgs = IsVarArgsLike(parameters);
    // Each parameter adds the square of its chosen candidate's index, so one late match costs more
    // than several slightly late ones: indices 2 and 0 give 4, while indices 1 and 1 give 2.
    int sum = 0;
    for (int i = 0; i < parameters.Length; i++) {
      var param = parameters[i];
      // When no argument is left for the varargs slot, it gets an empty array of its element type.
      if (parametersHaveVarArgs && args.Count == i) {
        outArgs.Add(new TypeValue(param, Array.CreateInstance(param.GetElementType(), 0)));
      } else {
        var arg = args[i];
        // Candidates start with the parsed readings in GetTypeMatches order (int, float, bool,
        // rule, string); the enum, null and packed-array options are appended after them and only
        // win when nothing earlier fits.
        var candidates = new List<TypeValue>(arg.Values);
        if (param.IsEnum && TryEnum(param, arg.Param, out var v)) {
          candidates.Add(new TypeValue(param, v));
        }
        // The text "null" can fill any reference-type parameter, but a string parameter takes the
        // earlier string candidate "null" instead.
        if (!param.IsValueType && arg.Param == "null") {
          candidates.Add(new TypeValue(param, null));
        }
        // Special case: if this is the last parameter in an argument list with varargs, then we
        // need to support first looking for an array, otherwise we will pack the argument into
        // an array of a single element even if the argument is assignable to arrays of the
        // parameter type.  This is important for rules that accept arrays of CardColor
        if (i == (parameters.Length - 1) && parametersHaveVarArgs) {
          // Packs every argument from i to the end into one array; if any of them has no value of
          // the element type, no array is offered.
          var va = TypedArray(args, i, args.Count - i, param.GetElementType());
          if (va != null) {
            candidates.Add(new TypeValue(va.GetType(), va));
          }
        }
        // Find the best match (if any) for this constructor
        bool found = false;
        // The first assignable candidate is taken. Example: "5" gives int 5, then float 5, then
        // string, so a float parameter costs 1 and an int parameter costs 0, and the int
        // constructor wins.
        for (int j = 0; j < candidates.Count; j++) {
          var candidate = candidates[j];
          if (candidate != null && param.IsAssignableFrom(candidate.Type)) {
            found = true;
            outArgs.Add(candidate);
            sum += j * j;
            break;
          }
        }
        // A parameter with no fitting candidate rules the constructor out.
        if (!found)
          return -2; // One of the found candidates didn't match any of the ctor's params
      }
    }
    return sum;
  }

  /// <summary>
  /// Returns null unless every argument in the range has a value that is an instance of
  /// elementType; no conversion is tried.
  /// </summary>
  private static object TypedArray(List<TypeValues> values, int start, int count, Type elementType) {
    var a = Array.CreateInstance(elementType, count);
    for (int i = 0; i < count; i++) {
      var v = values[start + i].ArgumentImplementing(elementType);
      if (v == null) return null;
      a.SetValue(v, i);
    }
    return a;
  }

  /// <summary>
  /// Matches an enum member's name ignoring case; on failure value is null.
  /// </summary>
  private static bool TryEnum(Type enumType, string name, out object value) {
    foreach (var v in Enum.GetValues(enumType)) {
      if (string.Equals(v.ToString(), name, StringComparison.OrdinalIgnoreCase)) {
        value = v;
        return true;
      }
    }
    value = null;
    return false;
  }

  private sealed class TypeValue {
    public readonly Type Type;
    public readonly object Value;
    public TypeValue(Type type, object value) {
      Type = type;
      Value = value;
    }
  }

  /// <summary>
  /// One raw argument string together with its typed readings, in preference order.
  /// </summary>
  private sealed class TypeValues {
    public readonly string Param;
    public readonly List<TypeValue> Values = new List<TypeValue>();

    public TypeValues(string param) { Param = param; }

    public object ArgumentImplementing(Type t) {
      // Returns the first non-null value that is an instance of t, or null if there is none.
      return Values.FirstOrDefault(v => v.Value != null && t.IsInstanceOfType(v.Value))?.Value;
    }
  }

  /// <summary>
  /// Readings are added in preference order, because Fitness scores a candidate by its position in
  /// this list.
  /// </summary>
  private static TypeValues GetTypeMatches(string param) {
    var tv = new TypeValues(param);
    // An integer may have a leading sign but no whitespace, decimal point or exponent: "-3" gives
    // both int and float readings, while "2.5" gives only a float.
    if (Int32.TryParse(param, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
                       out int i)) {
      tv.Values.Add(new TypeValue(typeof (int), i));
    }
    if (Single.TryParse(param, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out float f)) {
      tv.Values.Add(new TypeValue(typeof (float), f));
    }
    var pl = param.ToLowerInvariant();
    // Booleans match "true" or "false" in any case.
    if (pl == "true") tv.Values.Add(new TypeValue(typeof (bool), true));
    if (pl == "false") tv.Values.Add(new TypeValue(typeof (bool), false));
    List<RuleSpec> list;
    try {
      // Text that does not parse as a rule list simply yields no rule reading.
      list = RuleSpec.ParseList(param);
    } catch (System.ArgumentException) {
      list = new List<RuleSpec>();
    }
    // Only a single spec becomes a rule reading, built recursively through NewInstance; an unknown
    // name or arguments that fit no constructor add nothing.
    if (list.Count == 1) {
      var rule = NewInstance(list[0].Name, list[0].Args);
      if (rule != null) {
        tv.Values.Add(new TypeValue(rule.GetType(), rule));
      }
    }
    // If it's not something else, then it is just a String:
    tv.Values.Add(new TypeValue(typeof (string), param));
    return tv;
  }
 }
}
