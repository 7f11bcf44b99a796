/*
 * Moves each opponent unit onto an adjacent tile it can enter under the Underfoot rules.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class Rumble : UntargetedSpell
	{
        protected override List<Effect> Eval()
		{
            List<Effect> effects = new List<Effect>();
			// To prevent the "dying" units from the script to try to spring.
			foreach (Unit unit in Opponent().Units()) {
				// The CanAffect check also skips units this spell may not affect.
				if (!unit.IsDestroyed() && CanAffect(unit)) {
					effects.AddRange(Attack(unit));
				}
            }
            return effects;
		}

		/// <summary>
		/// Returns no effects when the unit has no enterable neighbour, and the unit stays in
		/// place.
		/// </summary>
		internal List<Effect> Attack(Unit target) {
			List<Effect> effects = new List<Effect>();
            TileSet underfootTiles = Underfoot.Enterable(target.Tile().Adjacent(), Underfoot.Is(target));
			if (underfootTiles.Size() > 0)
			{
				// The origin tile is captured before MoveUnitOnto runs.
				Tile from = target.Tile();
				Tile to = underfootTiles.Choice();
				effects.AddRange(from.MoveUnitOnto(to));
			}
            return effects;
		}
	}
}
