/*
 * An enchantment with no effect that exists for target selection. It offers up to two tile sets,
 * each holding every tile whose unit passes a ModifierTarget filter. A missing second filter gives
 * a null set.
 */
using System;
using System.Collections.Generic;

namespace CallersBane.Gameplay {
    public class SelectionTarget : EnchantmentRule {
        
        private readonly ModifierTarget target0;
        private readonly ModifierTarget target1;
        private readonly TargetArea area;
        
        public SelectionTarget(ModifierTarget target0) : this(target0, null) {}

        /// <summary>
        /// The area defaults to a single tile.
        /// </summary>
        public SelectionTarget(ModifierTarget target0, ModifierTarget target1) 
                : this(target0, target1, TargetArea.TILE) {}

        public SelectionTarget(ModifierTarget target0, ModifierTarget target1, TargetArea area) {
            this.target0 = target0;
            this.target1 = target1;
            this.area = area;
        }
        
        protected override SelectableTiles SelectableTilesRaw() {
            var tiles = Game.AllTiles();
            return new SelectableTiles(
                FilterTiles(tiles, target0), FilterTiles(tiles, target1));
        }
        
        protected override List<Effect> Enchant(Unit unit) {
            return new List<Effect>();
        }
        
        private static TileSet FilterTiles(TileSet tiles, ModifierTarget filter) {
            if (filter == null) {
                return null;
            }
            var result = new TileSet();
            foreach (var tile in tiles) {
                var unit = tile.Unit;
                // Empty tiles are skipped for unit filters; other filters are still asked about a
                // null unit.
                if (unit == null && filter is UnitTarget)
                    continue;
                try {
                    if (!filter.AppliesTo(unit))
                        continue;
                    result.Add(tile);
                } catch (NullReferenceException) {}
            }
            return result;
        }
    }
}
