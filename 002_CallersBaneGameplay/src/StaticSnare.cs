using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    // A rule for static snare trap cards.  If a creature enters the trap's
    // tile, it is dealt magic damage the specified number of times.  The
    // damage per strike is the caster's surge for the trap card's color when
    // the trap was played.
    public class StaticSnare : EventRule, IIncursionPlayedRule, IUnderfootRule, IAiValuedUnitRule {
        // Approximately how much of the damage is the combat part.
        private const double ExpectedHitShare = 0.5d;

        // The number of times to strike.
        private readonly int strikes;

        // The amount of damage per strike.
        private int surge;

        public StaticSnare(int strikes) {
            this.strikes = strikes;
        }

        /// <summary>
        /// Never triggers on ordinary events; all of its work is done through OnPlayed and
        /// OnEnteredBy.
        /// </summary>
        public override bool IsTrigger(Effect e) {
            return false;
        }

        public override List<Effect> Eval(Effect e) {
            return new List<Effect>();
        }

        /// <summary>
        /// The surge is fixed once, when the trap is played, and is not recalculated later. A
        /// colorless card uses energy surge, and int.MaxValue is passed as the cap.
        /// </summary>
        public List<Effect> OnPlayed(Player caster) {
            surge = Surge.Of(caster, Unit().Card.Color() ?? ResourceType.ENERGY,
                    int.MaxValue);
            return new List<Effect>();
        }

        // Underfoot trample effects.
        public List<Effect> OnEnteredBy(Unit entering) {
            // A surge of zero or less makes the trap do nothing, not even the tile animation.
            if (surge <= 0 || entering.IsDestroyed()) {
                return new List<Effect>();
            }
            var effects = new List<Effect>() {
                new TargetTiles(Unit().Card, new TileSet(entering.Tile()),
                        TargetArea.TILE, AnimationType.DEFAULT)
            };
            // Strikes stop early once the unit is removed or destroyed, so a unit killed by the
            // first strike is not hit again.
            for (int i = 0; i < strikes && !entering.IsRemoved() &&
                    !entering.IsDestroyed(); i++) {
                effects.AddRange(entering.Damage(AttackType.UNDEFINED, DamageType.MAGICAL,
                        surge, Unit().Card));
            }
            return effects;
        }

        /// <summary>
        /// Works like the mine's AI value, but the damage is surge times strikes. For example,
        /// surge 2 and 3 strikes give 6, capped by the HP of each neighbour.
        /// </summary>
        public double AiValue() {
            if (Unit().IsRemoved() || Unit().IsDestroyed()) {
                return 0d;
            }
            int dmg = 0;
            foreach (var unit in Tile().Adjacent().FilterUnits()) {
                if (unit.IsDestroyed() || Underfoot.Is(unit)) {
                    continue;
                }
                // surge * strikes could overflow if surge were very large, because Surge.Of is
                // capped at int.MaxValue.
                dmg = Math.Max(dmg, Math.Min(surge * strikes, unit.Hp()));
            }
            return -ExpectedHitShare * dmg;
        }

        /// <summary>
        /// Only the strike count goes into the description; the surge is not known until the trap
        /// is played.
        /// </summary>
        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.Amount(strikes);
            base.SetDescArgs(descBuilder);
        }
    }
}
