/*
 * Holds the rules built for a unit, grouped by kind. Each Add overload files a rule into the list
 * for its kind and, except for game rules, into a shared list that OnMainBegin and OnMainEnd walk
 * in insertion order. Adding a modifier rule also registers it with the game, and OnRemove takes
 * all of them back out, so the two calls must pair.
 */
namespace CallersBane.Gameplay {
using System.Collections.Generic;

using static Util;

public sealed class RuleContainer : IRules {
  private readonly Game game;
  /// <summary>
  /// Set as soon as any AttackRule is added and never cleared.
  /// </summary>
  private bool hasAttackRule;
  private readonly Dictionary<Phase, List<PhaseRule>> phaseRules =
      new Dictionary<Phase, List<PhaseRule>>();
  private readonly List<AbilityRule> abilityRules = new List<AbilityRule>();
  private readonly List<EventRule> eventRules = new List<EventRule>();
  private readonly List<ModifierRule> modifierRules = new List<ModifierRule>();
  private readonly List<GameRule> gameRules = new List<GameRule>();
  private readonly List<Rule> subRules = new List<Rule>();

  public RuleContainer(Game game) {
    this.game = game;
  }

  public void OnMainBegin(bool isActiveTurn) {
    foreach (Rule r in Rules()) {
      r.OnMainBegin(isActiveTurn);
    }
  }

  public void OnMainEnd(bool isActiveTurn) {
    foreach (Rule r in Rules()) {
      r.OnMainEnd(isActiveTurn);
    }
  }

  /// <summary>
  /// A phase list is created on first use, so the dictionary only holds phases that have at least
  /// one rule.
  /// </summary>
  public void Add(PhaseRule r) {
    if (!phaseRules.TryGetValue(r.GetPhase(), out var list)) {
      phaseRules[r.GetPhase()] = list = new List<PhaseRule>();
    }
    list.Add(r);
    subRules.Add(r);
    if (r is AttackRule) {
      hasAttackRule = true;
    }
  }

  public void Add(AbilityRule r) {
    abilityRules.Add(r);
    subRules.Add(r);
  }

  public void Add(EventRule r) {
    eventRules.Add(r);
    subRules.Add(r);
  }

  public void Add(ModifierRule r) {
    modifierRules.Add(r);
    game.AddModifierRule(r);
    subRules.Add(r);
  }

  /// <summary>
  /// Game rules stay out of subRules, so they get no OnMainBegin or OnMainEnd calls and do not
  /// appear in Rules().
  /// </summary>
  public void Add(GameRule r) {
    gameRules.Add(r);
  }

  /// <summary>
  /// When a rule matches several cases, the order of these type tests decides which overload is
  /// used; any other Rule type throws ArgumentException.
  /// </summary>
  public void AddAny(Rule r) {
    switch (r) {
      case AbilityRule b:
        Add(b);
        break;
      case PhaseRule b:
        Add(b);
        break;
      case EventRule b:
        Add(b);
        break;
      case ModifierRule b:
        Add(b);
        break;
      case GameRule b:
        Add(b);
        break;
      default:
        throw new System.ArgumentException("Can't add " + r.GetType().Name + " to a RuleContainer");
    }
  }

  public List<PhaseRule> PhaseRules(Phase p) {
    // For a phase with no rules this returns a new empty list, so adding to the result changes
    // nothing here.
    return phaseRules.TryGetValue(p, out var list) ? list : new List<PhaseRule>();
  }

  public List<AbilityRule> AbilityRules() => abilityRules;
  public List<EventRule> EventRules() => eventRules;
  public List<ModifierRule> ModifierRules() => modifierRules;
  public List<GameRule> GameRules() => gameRules;
  /// <summary>
  /// Returns a copy, so a callback that adds rules during OnMainBegin or OnMainEnd cannot break the
  /// foreach that is calling it.
  /// </summary>
  public List<Rule> Rules() => new List<Rule>(subRules);

  public bool HasAttackRule() => hasAttackRule;

  public bool IsRemoved() {
    return false;
  }

  public void OnRemove() {
    game.RemoveModifierRules(ModifierRules());
  }
}
}
