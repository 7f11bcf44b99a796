/*
 * Enchants any creature so that it counts as an Automaton and gains attack from other Automatons.
 * The first modifier adds the subtype to the unit itself. The second is limited to attack and adds
 * one point per Automaton on the board, minus one for the unit itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay {
    public class MetalHeart : EnchantmentRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }
    
        protected override List<Effect> Enchant(Unit unit) {
            Add(new Modifier(
                new Self().Init(unit), 
                new AddSubType(SubType.Automaton)));
            Add(new MetalHeartModifier(unit));
            return new List<Effect>();
        }
        
        private class MetalHeartModifier : SelfModifier {
    
            public MetalHeartModifier(Unit unit) : base(unit) {}
    
            public override HashSet<ModifierType> Types() {
                return ModifierTypes.OnlyAp;
            }
            
            public override int Modify(Unit unit, ModifierType type,
                    ModifierAttributes attr, int val) {
                // With three Automatons on the board, this one included, the unit gains 2 attack.
                return val + Board().UnitFilter().SubType(SubType.Automaton).Count()-1;
            }
        }
    }
}
