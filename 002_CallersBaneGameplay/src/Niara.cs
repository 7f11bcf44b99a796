/*
 * When the rule fires, every unit the owner controls gets temporary attack equal to the number of
 * distinct subtypes across all of those units.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class Niara : UnitCountedDownRule {

        public override List<Effect> Eval(Effect trigger) {
            var ownerUnits = Unit().Player().Units();
            // Counted once before the loop, so every unit gets the same bonus.
            var numOwnerSubTypes = CountSubTypes(ownerUnits);

            var returnEffects = new List<Effect>();
            foreach (var unit in ownerUnits)
                returnEffects.AddRange(EnchantmentRule.BuffUnit(
                        new IncApUntilEndOfTurnEnchantment(numOwnerSubTypes), unit, Unit().Card));
            
            return returnEffects;
        }
        
        private static int CountSubTypes(List<Unit> units) {
            return GetSubTypes(units).Count;
        }

        /// <summary>
        /// The SortedSet drops duplicates, so a shared subtype counts once: units with subtypes A,B
        /// and B,C give 3.
        /// </summary>
        private static SortedSet<SubType> GetSubTypes(List<Unit> units) {
            var subtypes = new SortedSet<SubType>();
            foreach (var unit in units)
                subtypes.UnionWith(unit.SubTypes());
            return subtypes;
        }
    }
}
