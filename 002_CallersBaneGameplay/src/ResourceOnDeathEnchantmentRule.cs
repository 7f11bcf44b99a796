/*
 * Base class for enchantments on the caster's own units that add 1 output of a resource type when
 * the unit is destroyed. Subclasses only choose the resource type.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    
    public abstract class ResourceOnDeathEnchantmentRule : EnchantmentRule {
        
        protected abstract ResourceType ResourceType();
        
        protected override SelectableTiles SelectableTilesRaw() {
            return PlayerUnitsSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            Add(new ResourceOnDeathEffect(unit, ResourceType()));
            return new List<Effect>();
        }
        
        internal class ResourceOnDeathEffect : UnitDestroyedRule {
            internal Player player; 
            internal ResourceType resourceType;

            public ResourceOnDeathEffect(Unit unit, ResourceType resourceType) : 
                base(unit) {
                    this.resourceType = resourceType;
                    // The owner is captured when the enchantment is applied, so the output goes to
                    // that player when the rule fires after destruction.
                    player = Unit().Player();
            }

            protected override List<Effect> Eval(RemoveUnit trigger) {
                player.Output.Inc(resourceType, 1);
                return new List<Effect>();
            }
        }
    }
}
