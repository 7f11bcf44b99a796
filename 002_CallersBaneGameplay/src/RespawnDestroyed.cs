/*
 * Enchants any creature so that, when it is destroyed and its tile is left empty, a new unit of
 * the same card is created on that tile. Every creation goes through RemoveCardWrapper. The
 * wrapper removes a non-token card from its player with both flags set to true, then forwards to
 * any callback it was given. This enchantment supplies SetCountdown(1).
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class RespawnDestroyed : EnchantmentRule {

        /// <summary>
        /// Static, so one callback is shared by every instance.
        /// </summary>
        private static readonly IUnitCreated SetCountdownCallback = new SetCountdown(1);
        
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            Add(new RespawnOnDeath(unit, SetCountdownCallback));
            return new List<Effect>();
        }
        
        public class RespawnOnDeath : UnitDestroyedRule {
            private readonly IUnitCreated unitCreated;

            public RespawnOnDeath(Game game) : this(game, (IUnitCreated) null) {}

            public RespawnOnDeath(Game game, IUnitCreated unitCreated)
                    : this(game, null, unitCreated) {}

            public RespawnOnDeath(Unit unit) : this(unit, (IUnitCreated) null) {}

            public RespawnOnDeath(Unit unit, IUnitCreated unitCreated) 
                    : this(unit.Game, unit, unitCreated) {}

            /// <summary>
            /// All the public constructors lead here; Init ties the rule to the game and, when one
            /// is given, to the unit.
            /// </summary>
            private RespawnOnDeath(Game game, Unit unit, IUnitCreated unitCreated) {
                Init(game, unit);
                // The callback is always wrapped, even when it is null, so the card removal still
                // runs.
                this.unitCreated = new RemoveCardWrapper(unitCreated);
            }

            public override bool IsTrigger(RemoveUnit e) {
                // An occupied tile blocks the respawn.
                return base.IsTrigger(e) && e.Tile.IsEmpty;
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                return UnitUtil.Create(Game, trigger.Unit.Card, 
                    new TileSet(trigger.Tile), unitCreated);
            }
            
            private class RemoveCardWrapper : UnitCreated {
                
                private readonly IUnitCreated unitCreated;

                private RemoveCardWrapper() : this(null) {}

                internal RemoveCardWrapper(IUnitCreated unitCreated) {
                    this.unitCreated = unitCreated;
                }

                public override List<Effect> OnUnitCreated(Unit unit) {
                    if (!unit.Card.IsToken())
                        CardUtil.RemoveCardFrom(unit.Player(), unit.Card, true, true);
                    // A null callback adds no further effects.
                    return unitCreated == null 
                        ? new List<Effect>() : unitCreated.OnUnitCreated(unit);
                }
            }
        }
    }
}
