/*
 * Transferable enchantment that grants +2 attack. When the enchanted unit is destroyed, Choice()
 * picks a creature adjacent to the tile where it died, and a new copy is built from the source
 * rule and applied to that creature with the same card. If no adjacent creature exists, the chain
 * ends.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class EternalSword : TransferableEnchantmentRule
    {
        public EternalSword() { }

        public EternalSword(TransferableEnchantmentRule sourceRule) : base(sourceRule) {}

        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> OnEnchant(Player owner, Unit unit)
        {
            Add(new IncAp(unit, 2));
            Add(new EternalSwordEventRule(this, unit, Card()));
            return new List<Effect>();
        }
        
        public class EternalSwordEventRule : UnitDestroyedRule
        {
            /// <summary>
            /// Passed on at each hop so every copy enchants with the original card.
            /// </summary>
            private Card card;
            private TransferableEnchantmentRule sourceEnchantment;

            public EternalSwordEventRule(TransferableEnchantmentRule sourceEnchantment, Unit unit, Card card)
                : base(unit)
            {
                this.card = card;
                this.sourceEnchantment = sourceEnchantment;
            }

            protected override List<Effect> Eval(RemoveUnit trigger)
            {
                // Adjacency is taken from the trigger's tile, the tile the unit was removed from.
                Tile choice = trigger.Tile.Adjacent().UnitFilter().Creatures()
                    .Tiles().Choice();
                if (choice != null)
                {
                    // The source is marked as transferred before the new copy is created from it,
                    // so each copy links back to the same source rule.
                    sourceEnchantment.SetTransferred();
                    return EnchantUnit(new EternalSword(sourceEnchantment),
                        choice.Unit, card);
                }
                return new List<Effect>();
            }
        }
    }
}
