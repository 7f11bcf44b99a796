/*
 * While the rule is active, any combat damage to one of the owner's units is followed by healing
 * that unit for 3, credited to this card.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class SteelwoodDedication : PersistentRule
    {
        public SteelwoodDedication(int rounds) : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new SteelwoodDedicationEventRule(Player(), Card()));
            return new List<Effect>();
        }

        private class SteelwoodDedicationEventRule : AnyUnitDamagedRule
        {
            private readonly Player player;
            private readonly Card card;

            public SteelwoodDedicationEventRule(Player player, Card card)
            {
                this.player = player;
                this.card = card;
            }

            protected override bool IsTrigger(DamageUnit e)
            {
                // Keeps the base check, then requires combat damage according to DamageUtil and a
                // target owned by the captured player. Non-combat damage and the opponent's units
                // are ignored.
                return base.IsTrigger(e) && DamageUtil.IsCombatDamage(player.Game, e.DamageType) && e.TargetUnit.Player() == player;
            }

            protected override List<Effect> Eval(DamageUnit trigger)
            {
                // The heal is always 3 and does not depend on the damage taken. For example, 5
                // damage followed by a heal of 3 leaves the unit 2 down. Null is passed for the
                // tile.
                return trigger.TargetUnit.Heal(null, 3, card);
            }
        }
    }
}
