using System;
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    // A rule for proximity mine cards.  If a non-flying creature destroys the
    // mine in combat, or a creature enters the mine's tile, that creature is
    // dealt damage.
    public class ProximityMine : UnitTerminatedRule, IUnderfootRule, IAiValuedUnitRule {
        // Approximately how much of the damage is the combat part.
        private const double ExpectedHitShare = 0.5d;

        // The amount of damage to deal.
        private readonly int damage;

        public ProximityMine(int damage) {
            this.damage = damage;
        }

        /// <summary>
        /// Fires only when an attacker of undefined attack type is still on the board and does not
        /// fly, so flyers that kill the mine take no damage.
        /// </summary>
        protected override bool IsTrigger(TerminateUnit e) {
            return base.IsTrigger(e) &&
                    e.AttackerUnit != null &&
                    e.AttackType == AttackType.UNDEFINED &&
                    !e.AttackerUnit.IsRemoved() &&
                    !Underfoot.Flies(e.AttackerUnit);
        }

        /// <summary>
        /// The damage is combat damage credited to the mine's card; IsTrigger has already ensured
        /// AttackerUnit is not null.
        /// </summary>
        protected override List<Effect> Eval(TerminateUnit e) {
            return e.AttackerUnit.Damage(
                    AttackType.UNDEFINED, DamageType.COMBAT, damage, Unit().Card);
        }

        // Underfoot trample effects.
        public List<Effect> OnEnteredBy(Unit entering) {
            // A unit already destroyed before it finishes entering takes no damage and shows no
            // targeting animation.
            if (entering.IsDestroyed()) {
                return new List<Effect>();
            }
            var effects = new List<Effect>() {
                new TargetTiles(Unit().Card, new TileSet(entering.Tile()),
                        TargetArea.TILE, AnimationType.DEFAULT)
            };
            // Entering damage is physical, not combat, so it is counted apart from the mine's
            // combat hit.
            effects.AddRange(entering.Damage(AttackType.UNDEFINED, DamageType.PHYSICAL,
                    damage, Unit().Card));
            return effects;
        }

        /// <summary>
        /// Negative value for the AI: half of the largest damage the mine could deal to any
        /// adjacent non-underfoot unit, capped by that unit's HP. With damage 3 and neighbours at 2
        /// and 5 HP, the value is -0.5 * 3 = -1.5.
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
                dmg = Math.Max(dmg, Math.Min(damage, unit.Hp()));
            }
            return -ExpectedHitShare * dmg;
        }

        /// <summary>
        /// The damage amount is written before the base arguments.
        /// </summary>
        public override void SetDescArgs(DescBuilder descBuilder) {
            descBuilder.Amount(damage);
            base.SetDescArgs(descBuilder);
        }
    }
}
