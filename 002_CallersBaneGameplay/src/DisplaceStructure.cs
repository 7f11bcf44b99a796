/*
 * A free ability used at Ac zero and tagged Displacement. It moves a chosen structure onto one
 * neighbouring tile the structure can enter, then resets the caster's Ac.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay {

	public class DisplaceStructure : AbilityRule {

		protected override SelectableTiles SelectableTilesRaw() {
			return AllStructuresSel();
		}

		protected override List<Effect> Eval(DataMap data) {
			Tile target = data.Tile1(Game);
			List<Effect> result = new List<Effect>();
			// Neighbours are filtered by Underfoot rules for the target unit itself, not for the
			// caster.
			TileSet moveTo = Underfoot.Enterable(target.Adjacent(), Underfoot.Is(target.Unit));
			// With no enterable neighbour the structure stays put, but the Ac reset still happens.
			if (!moveTo.IsEmpty()) {
				result.AddRange(target.MoveUnitOnto(moveTo.Choice()));
			}
			result.AddRange(Unit().ResetAc());
			return result;
		}

		public override SortedSet<SubType> SubTypes() {
			SortedSet<SubType> result = new SortedSet<SubType>();
			result.Add(SubType.Displacement);
			return result;
		}

		protected override bool IsAbilityActive() {
			return Unit().Ac() == 0;
		}

		protected override DisplayInfo GetDisplayInfo() {
			return new DisplayInfo("Displace Structure", "Target structure is moved to a random unoccupied, adjacent tile.");
		}

		public override Resources Cost() {
			return AbilityRule.FREE;
		}
	}
}
