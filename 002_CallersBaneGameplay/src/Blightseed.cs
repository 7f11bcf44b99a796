/*
 * Spell on one of the player's own creatures with AC enabled. It raises the creature's AC by 2 and
 * attaches a turn-begin phase rule that, when evaluated, gives the owner 2 decay, draws two cards
 * and removes the enchantment.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Blightseed : AnyUnitSpell
    {
        protected override SelectableTiles SelectableTilesRaw()
        {
            return new SelectableTiles(Player().UnitFilter().Creatures().AcEnabled().Tiles());
        }

        protected override List<Effect> Eval(Tile t)
        {
            return EnchantmentRule.BuffUnit(new BlightseedEnchantment(), t.Unit, Card());
        }

        private class BlightseedRule : TurnBeginPhaseRule
        {
            private readonly EnchantmentRule removalRule;

            public BlightseedRule(Unit unit, EnchantmentRule removalRule) : base(unit)
            {
                this.removalRule = removalRule;
            }

            public override List<Effect> Eval()
            {
                Player player = Unit().Player();
                // The decay is added straight to the available resources rather than returned as
                // an effect; only the draws become effects.
                player.Available.Inc(ResourceType.DECAY, 2);
                var eval = new List<Effect>();
                eval.AddRange(player.DrawCards(2));
                // removalRule is the enchantment that created this rule, so this detaches it from
                // the unit.
                Unit().RemoveEnchantmentRule(removalRule);
                return eval;
            }
        }

        private class BlightseedEnchantment : EnchantmentRule
        {
            protected override List<Effect> Enchant(Unit unit)
            {
                Add(new BlightseedRule(unit, this));
                return unit.ModifyAc(2);
            }
        }
    }
}
