/*
 * Deals magical damage to the chosen unit equal to the caster's structure count, so 3 structures
 * deal 3, then adds one to the caster's energy output.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    public class MachineChant : AnyUnitSpell {
        protected override List<Effect> Eval(Tile t) {
            var effects = new List<Effect>();
            var numStructures = Player().UnitFilter().Structures().Count();
            effects.AddRange(t.Unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, numStructures, Card()));
            Player().Output.Inc(ResourceType.ENERGY, 1);
            return effects;
        }
    }
}
