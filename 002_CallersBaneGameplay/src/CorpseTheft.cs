/*
 * Targets any creature and attaches a SeedRule for a unit of that creature's own card type. The
 * tile candidates are always the caster's board, whatever the trigger. Each unit created through
 * it gets a permanent Undead subtype via AddPermanentSubTypeEnchantment.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    // Enchantment for the corpseTheft card.
    public class CorpseTheft : EnchantmentRule {
        /// <summary>
        /// One static instance is shared by all CorpseTheft enchantments. It holds only a readonly
        /// subtype, so no per-use state is shared.
        /// </summary>
        private static readonly IUnitCreated addUndeadSubType =
            new AddPermanentSubType(SubType.Undead);

        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override List<Effect> Enchant(Unit unit) {
            // The card type is read at enchant time, and the candidates come from the caster's
            // board rather than the enchanted creature's owner.
            var rule = new SeedRuleWithTarget(unit, unit.Card.Type, addUndeadSubType,
                    Player().Board.Tiles());
            Add(rule);
            return new List<Effect>();
        }

        private class AddPermanentSubType : UnitCreated {
            private readonly SubType subType;

            public AddPermanentSubType(SubType subType) {
                this.subType = subType;
            }

            public override List<Effect> OnUnitCreated(Unit unit) {
                // Applies the subtype through the enchantment, which adds one to the created
                // unit's Undead count.
                return StartbuffUnit(new AddPermanentSubTypeEnchantment(subType), unit);
            }
        }

        private class SeedRuleWithTarget : SeedRule {
            private readonly TileSet targetCandidates;

            public SeedRuleWithTarget(Unit unit, CardType seedUnitType,
                    IUnitCreated unitCreated, TileSet targetCandidates)
                    : base(unit, seedUnitType, unitCreated) {
                this.targetCandidates = targetCandidates;
            }

            /// <summary>
            /// Ignores the trigger and returns the tile set captured when the rule was built.
            /// </summary>
            public override TileSet TargetCandidates(RemoveUnit trigger) {
                return targetCandidates;
            }
        }
    }
}
