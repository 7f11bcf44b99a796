/*
 * Defines spell card rules. Each chooses its legal targets by overriding SelectableTilesRaw, and
 * its Eval turns the chosen tiles into the spell's effects, which the rules engine then runs
 * through event rules. ThisUnitPlayedRule instead lets a unit's own rule react when its card is
 * played.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class SurgeDummy : Rule {
    }

    public class SurgeFocus : AnyUnitSpell {
        protected override List<Effect> Eval(Tile t) {
            return EnchantmentRule.BuffUnit(new IncApUntilEndOfTurnEnchantment(Surge.Of(Player(), ResourceType.ENERGY, int.MaxValue)), t.Unit, Card());
        }
    }

    public class ThunderSurge : SequentialSpellRule {

        public const int STRENGTH = 2;

        protected override List<Effect> Eval(TileSet targetTiles) {
            var effects = new List<Effect>();
            // Deals STRENGTH magical damage, 2, to the unit on every target tile, collecting the
            // effects in tile order.
            foreach (var tile in targetTiles) {
                effects.AddRange(tile.Unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, STRENGTH, Card()));
            }
            return effects;
        }
    }

    public class Unbind : SpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            // Any enchanted unit is a legal target, whichever side it is on.
            return new SelectableTiles(
                Game.UnitFilter().Enchanted().Tiles());
        }

        protected override List<Effect> Eval(DataMap data) {
            return data.Tile1(Game).KillUnit(Card());
        }

        public override TargetArea GetTargetArea() {
            return TargetArea.TILE;
        }
    }

    public class TickBomb : SpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllStructuresSel();
        }

        protected override List<Effect> Eval(DataMap data) {
            return data.Tile1(Game).KillUnit(Card());
        }

        public override TargetArea GetTargetArea() {
            return TargetArea.TILE;
        }
    }

    public class Transposition : SpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            // Both selections come from the caster's own occupied tiles.
            var sel = Player().Occupied();
            return new SelectableTiles(sel, sel);
        }

        protected override List<Effect> Eval(DataMap data) {
            var t1 = data.Tile1(Game);
            var t2 = data.Tile2(Game);
            // The card is drawn first, so its effects come before those of the swap.
            var effects = Player().DrawCards(1);
            effects.AddRange(t1.Swap(t2));
            return effects;
        }
    }

    public class SwapRows : SpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(Player().Board.Tiles(), Player().Board.Tiles());
        }

        protected sealed override List<Effect> Eval(DataMap data) {
            var row1 = data.Tile1(Game).Position.Row;
            var row2 = data.Tile2(Game).Position.Row;
            var board = Player().Board;
            var effects = new List<Effect>();
            // Each row is read as three tiles indexed 0 to 2. A column is exchanged only if
            // CanAffect accepts both of its units, while the other columns still move.
            for (var i = 0; i < 3; i++) {
                var t1 = board.TileFor(row1, i);
                var t2 = board.TileFor(row2, i);
                if (CanAffect(t1.Unit) && CanAffect(t2.Unit)) {
                    effects.AddRange(t1.TeleportOrSwap(t2));
                }
            }
            return effects;
        }

        public override TargetArea GetTargetArea() {
            return TargetArea.ROW_SIDE;
        }
    }

    public class VigorExtraction : AnyUnitSpell {
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(
                Game.UnitFilter().AcEnabled().Tiles());
        }

        protected override List<Effect> Eval(Tile t) {
            var effects = new List<Effect>();
            var unit = t.Unit;
            effects.AddRange(unit.ModifyAc(2));
            // The check runs after the +2, so a unit at 2 reaches 4 and adds one DECAY to the
            // caster's output.
            if (unit.Ac() >= 4) {
                Player().Output.Inc(ResourceType.DECAY, 1);
            }
            return effects;
        }
    }

    public class ViolentDispersal : AnyUnitSpell {
        public const int STRENGTH = 8;

        protected override List<Effect> Eval(Tile t) {
            return t.Unit.Damage(AttackType.UNDEFINED, DamageType.MAGICAL, STRENGTH, Card());
        }
    }

    public class ThoughtTrap : AnyUnitSpell {
        protected override SelectableTiles SelectableTilesRaw() {
            return new SelectableTiles(
                Game.UnitFilter().AcEnabled().Tiles());
        }

        protected override List<Effect> Eval(Tile t) {
            var unit = t.Unit;
            // Passes the unit's current Ac as the change itself.
            return unit.ModifyAc(unit.Ac());
        }
    }

    public class SwapCountdown : SpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            var tiles = Game.UnitFilter().AcEnabled().Tiles();
            return new SelectableTiles(tiles, tiles);
        }

        protected override List<Effect> Eval(DataMap data) {
            var effects = new List<Effect>();
            var unit = data.Tile1(Game).Unit;
            var other = data.Tile2(Game).Unit;
            // The first value is saved before it is overwritten, so 1 and 5 become 5 and 1.
            int swap = unit.Ac();
            effects.AddRange(unit.SetAc(other.Ac()));
            effects.AddRange(other.SetAc(swap));
            return effects;
        }
    }

    public class SwirlingSmoke : SequentialSpellRule {
        protected override SelectableTiles SelectableTilesRaw() {
            return AllCreaturesSel();
        }

        protected override bool Include(Tile tile) {
            Unit unit = tile.Unit;
            // Narrows the base filter to creatures.
            return base.Include(tile) && unit.Card.IsCreature();
        }

        protected override List<Effect> Eval(TileSet targetTiles) {
            var effects = new List<Effect>();
            foreach (Tile t in targetTiles) {
                var target = t.Unit;
                // Each target is changed by 1 before it loses its enchantments.
                effects.AddRange(target.ModifyAc(1));
                target.RemoveEnchantments();
            }
            return effects;
        }
    }

    public abstract class ThisUnitPlayedRule : CardPlayedRule {
        protected abstract List<Effect> OnPlayed();

        protected override bool IsTrigger(CardPlayed e) {
            // Compares by reference, so only this exact card object triggers the rule, not another
            // copy of the same card type.
            return ReferenceEquals(e.Card, Unit().Card);
        }

        public override List<Effect> Eval(Effect trigger) {
            return OnPlayed();
        }
    }

    public class UnderdogSpite : UntargetedSpell {
        protected override List<Effect> Eval() {
            var effects = new List<Effect>();
            foreach (Unit unit in Player().UnitFilter().Units()) {
                // Only the caster's units that have an attack rule and an Ap of at most 2 are
                // changed, by -1 each.
                if (unit.HasAttackRule() && unit.Ap() <= 2) effects.AddRange(unit.ModifyAc(-1));
            }
            return effects;
        }
    }

    public class UnleashIdolPower : OpponentUnitSpell {
        protected override List<Effect> Eval(Tile t) {
            return new List<Effect>();
        }
    }
}
