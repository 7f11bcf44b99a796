/*
 * When a creature card matching this tile's color is played and adds a subtype not already held by
 * the owner's other units, each of the owner's creatures with an attack rule gets +1 attack until
 * end of turn.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public class NiaraAttackBuff : CardPlayedRule
  {
    protected override bool IsTrigger(CardPlayed e)
    {
      if (!e.Color.Equals(Unit().Tile().Color) ||
      e.Card == Unit().Card ||
      !e.Card.IsCreature())
      {
        return false;
      }
      var playerSubTypes = new HashSet<SubType>();
      foreach (Unit unit in Unit().Player().Units())
      {
        // Units whose card Id equals the played card's Id are left out, so the played card's own
        // subtypes are not counted as already present.
        if (!unit.Card.Id.Equals(e.Card.Id))
        {
          playerSubTypes.UnionWith(unit.SubTypes());
        }
      }

      var prePlayerSubTypesCount = playerSubTypes.Count;

      playerSubTypes.UnionWith(e.Card.SubTypes());

      // Example: existing {Human} plus a played {Human, Undead} grows the set from 1 to 2 and
      // triggers, while a Human-only card does not.
      return playerSubTypes.Count > prePlayerSubTypesCount;
    }

    public override List<Effect> Eval(Effect trigger)
    {
      var effects = new List<Effect>();
      foreach (Unit unit in Unit().Player().UnitFilter().Creatures())
      {
        if (unit.HasAttackRule())
        {
          effects.AddRange(EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(1), unit, Unit().Card));
        }
      }
      return effects;
    }
  }
}
