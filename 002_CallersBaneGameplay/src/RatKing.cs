/*
 * Summons three Beast Rat tokens for the card's owner within the radius-7 area around a chosen
 * tile on the caster's side.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
	public class RatKing : SpellRule
	{
		protected override SelectableTiles SelectableTilesRaw()
		{
			return PlayerAllSel();
		}

		protected override List<Effect> Eval(DataMap data)
		{
            Tile zone = data.Tile1(Game);
            List<Effect> effects = new List<Effect>();
            TileSet area = AreaUtil.Radius7(zone);
            // The same area set is passed to each of the three CreateToken calls.
            for (int i = 0; i < 3; i++)
            {
                effects.AddRange(UnitUtil.CreateToken(Game, Game.Cards.ByName("Beast Rat"), Card().Owner, area, null));
            }
            return effects;
        }

        /// <summary>
        /// RADIUS_7 matches the area that Eval builds with AreaUtil.Radius7.
        /// </summary>
        public override TargetArea GetTargetArea()
		{
			return TargetArea.RADIUS_7;
		}
	}
}
