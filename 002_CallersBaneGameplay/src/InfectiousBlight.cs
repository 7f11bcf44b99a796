/*
 * Transferable enchantment for any creature that poisons the unit. When the unit is terminated by
 * poison damage, Choice() picks a creature from the occupied tiles of that tile's board, and a new
 * copy built from the source rule is applied to it with the same card, after the source is marked
 * as transferred. If no creature remains, the chain stops.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
    public class InfectiousBlight : TransferableEnchantmentRule
    {
        public InfectiousBlight() { }

        protected InfectiousBlight(TransferableEnchantmentRule sourceRule) : base(sourceRule) { }


        protected override SelectableTiles SelectableTilesRaw()
        {
            return AllCreaturesSel();
        }

        protected override List<Effect> OnEnchant(Player owner, Unit unit)
        {
            // The poison is applied as a separate buff, with this enchantment's card as the
            // source.
            BuffUnit(new PoisonEnchantment(), unit, Card());
            Add(new InfectiousBlightEventRule(this, unit, Card()));
            return new List<Effect>();
        }
        
        public class InfectiousBlightEventRule : UnitTerminatedRule
        {
            private Card card;
            private TransferableEnchantmentRule sourceEnchantment;

            public InfectiousBlightEventRule(TransferableEnchantmentRule sourceEnchantment, Unit unit, Card card)
                : base(unit)
            {
                this.card = card;
                this.sourceEnchantment = sourceEnchantment;
            }

            protected override bool IsTrigger(TerminateUnit e)
            {
                // Terminations by other damage types leave the blight where it is, without
                // spreading.
                return base.IsTrigger(e) && e.DamageType == DamageType.POISON;
            }

            protected override List<Effect> Eval(TerminateUnit tu)
            {
                // Candidates come from the board of the terminated unit's tile, limited to
                // creatures.
                Tile choice = tu.TargetTile.Board.Occupied().UnitFilter().Creatures()
                    .Tiles().Choice();
                if (choice == null)
                {
                    return new List<Effect>();
                }
                // The source is marked as transferred before the chained copy is created, so every
                // hop links back to the same source rule.
                sourceEnchantment.SetTransferred();
                return EnchantUnit(new InfectiousBlight(sourceEnchantment), choice.Unit, card);
            }
        }
    }
}
