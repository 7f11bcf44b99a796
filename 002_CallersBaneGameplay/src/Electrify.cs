using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public static class Electrify
    {
        /// <summary>
        /// A ranged hit down the attacker's row: the first unit that blocks the lane takes the
        /// damage, or the row's idol when none does.
        /// </summary>
        public static List<Effect> RangedAttack(Unit attacker, int amount, Card sourceCard, DamageType damageType)
        {
            var effects = new List<Effect>();
            Tile source = attacker.Tile();
            Board opponentBoard = GameUtil.OpponentFor(attacker).Board;
            Tile target = AttackTargets.FirstInLane(opponentBoard.TilesForRow(source), AttackType.RANGED, true);
            if (target != null)
            {
                effects.Add(new UnitAttackTile(source, target));
                effects.AddRange(target.Unit.Damage(attacker, AttackType.RANGED, damageType, amount, sourceCard));
            }
            else
            {
                Idol idol = opponentBoard.Idols[source.Position.Row];
                effects.Add(new UnitAttackIdol(source, idol));
                effects.AddRange(idol.Damage(source, AttackType.RANGED, damageType, amount, sourceCard));
            }
            return effects;
        }
    }
}
