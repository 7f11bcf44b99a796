/*
 * An attack-phase rule whose evaluation yields one UnitAttackDone effect for its unit's tile.
 */
namespace CallersBane.Gameplay {
using System.Collections.Generic;

using static Util;

public sealed class AttackDone : AttackPhaseRule {
  public AttackDone(Unit unit) : base(unit) { }
  public override List<Effect> Eval() => new List<Effect> { new UnitAttackDone(Tile()) };
}
}
