/*
 * Lasts 3 rounds. Registers a Spiky rule with amount 2 whose trigger is narrowed to damage against
 * the owner's units.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class Ruse : PersistentRule
    {
        public Ruse() : base(3)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new RuseSpiky(Player(), 2));
            return new List<Effect>();
        }

        private class RuseSpiky : Spiky
        {
            private readonly Player player;

            public RuseSpiky(Player player, int amount) : base(amount)
            {
                this.player = player;
            }

            protected override bool IsTrigger(DamageUnit e)
            {
                // Requires MELEE damage from an attacker that exists and has not been removed;
                // damage with no attacker or of another attack type is ignored.
                return player == e.TargetUnit.Player() && e.AttackerUnit != null && !e.AttackerUnit.IsRemoved() &&
                       e.AttackType == AttackType.MELEE;
            }
        }
    }
}
