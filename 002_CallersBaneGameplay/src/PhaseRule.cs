namespace CallersBane.Gameplay {
using System.Collections.Generic;

using static Util;

/// <summary>
/// Base for rules that act in one turn phase for a single unit. Init(Unit) must run before any
/// accessor, because they all read the unit.
/// </summary>
public abstract class PhaseRule : Rule {
  private Unit unit;

  protected PhaseRule() { }
  protected PhaseRule(Unit unit) => Init(unit);

  /// Evaluates the ability and returns the effect
  public abstract List<Effect> Eval();

  /** Returns the phase this rule acts in. */
  public abstract Phase GetPhase();

  /** Called with the unit when this rule is instantiated. */
  public void Init(Unit u) {
    unit = u;
    // Game is taken from the unit, so it replaces any value set earlier by the factory.
    Game = u.Game;
    // Runs the subclass hook only after unit and Game are set.
    Init();
  }

  /** Override to avoid basic init/constructor juggling. */
  protected virtual void Init() { }

  protected Unit Unit() => unit;

  public virtual bool IsActive() => true;

  public virtual void PreEval() { }
  public virtual bool IsEvalDone() => true;

  protected Player Player() => unit.Player();
  /// <summary>
  /// Opponent is derived from the owning player each time, not stored.
  /// </summary>
  protected Player Opponent() => GameUtil.OpponentFor(unit.Player());
  protected Tile Tile() => unit.Tile();
  protected Card Card() => unit.Card;
}
}
