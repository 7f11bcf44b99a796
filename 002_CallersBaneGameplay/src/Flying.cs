/*
 * A move rule that lets the unit reach any enterable tile on its player's board. A step to an
 * adjacent tile is a plain move, while any longer jump also raises the unit's Ac by 1.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class Flying : Move {

		public Flying(int maxUsages) : base(maxUsages) {
		}
		
		public Flying() : this(1) {
		}
		
		protected override SelectableTiles SelectableTilesRaw() {
			return new SelectableTiles(Underfoot.Enterable(Player().Board.Tiles(), Underfoot.Is(Unit())));
		}

		public override List<Effect> DoMove(Tile to) {
			if (Tile().IsAdjacentTo(to)) {
				return base.DoMove(to);
			}
			List<Effect> result = base.DoMove(to);
			result.AddRange(Unit().ModifyAc(1));
			return result;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Flying", "");
		}
	}
}
