using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  /// <summary>
  /// Irva rule.
  /// Whenever a friendly Undead unit deals damage to a target, this also deals 2 Magic Damage to it.
  /// </summary>
  public class Irva : DealDamageRule
  {
    private bool IsTrigger(int amount, Unit attacker)
    {
      // Needs positive damage from a different friendly Undead attacker.
      return amount > 0 && attacker != null && attacker != Unit() && attacker.Player() == Unit().Player() && attacker.IsSubType(SubType.Undead);
    }

    public override bool IsTrigger(DamageUnit e)
    {
      return IsTrigger(e.Amount, e.AttackerUnit);
    }

    public override bool IsTrigger(DamageIdol e)
    {
      return IsTrigger(e.Amount, e.AttackerUnit);
    }

    public override List<Effect> Eval(Effect trigger)
    {
      // Plays this unit's animation before the ranged attack.
      var effects = new List<Effect> { UnitPlayAnimation.Action(Tile()) };
      // The 2 damage is a ranged attack from this unit.
      effects.AddRange(Electrify.RangedAttack(Unit(), 2, Unit().Card, DamageType.MAGICAL));
      return effects;
    }
  }
}
