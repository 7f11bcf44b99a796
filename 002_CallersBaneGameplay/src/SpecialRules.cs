/*
 * Persistent rules that, when evaluated, add extra rules to ruleContainer. AescalonSpires lasts 3
 * rounds and adds a respawn-on-death rule tied to its own removal rule. AshenVapors lasts the
 * given number of rounds and adds IncPoisonDamage.
 */
using System.Collections.Generic;


namespace CallersBane.Gameplay
{
    public class AescalonSpires : PersistentRule
    {
        private class AescalonRespawnOnDeath : RespawnDestroyed.RespawnOnDeath
        {
            private readonly RemoveAfterRounds removeRule;

            public AescalonRespawnOnDeath(Game game, RemoveAfterRounds removeRule)
                : base(game)
            {
                this.removeRule = removeRule;
            }

            public override bool IsTrigger(RemoveUnit e)
            {
                // Fires only while the persistent rule still has rounds left, the removal was a
                // destroy, and the tile is now empty.
                return removeRule.GetRoundsLeft() > 0 && e.RemovalType == RemovalType.DESTROY && e.Tile.IsEmpty;
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // Calls ModifyAc(-1) on the removal rule before the inherited respawn runs.
                removeRule.ModifyAc(-1);
                return base.Eval(trigger);
            }
        }

        public AescalonSpires()
            : base(3)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new AescalonRespawnOnDeath(this.Game, GetRemovalRule()));
            return new List<Effect>();
        }
    }

    public class AshenVapors : PersistentRule
    {
        public AshenVapors(int rounds)
            : base(rounds)
        {
        }

        protected override List<Effect> Eval(DataMap data)
        {
            ruleContainer.Add(new IncPoisonDamage());
            return new List<Effect>();
        }
    }
}
