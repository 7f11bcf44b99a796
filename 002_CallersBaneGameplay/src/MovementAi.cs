/*
 * Greedy planner for move abilities. Each pass, up to 10 of them, tries every candidate tile for
 * every eligible unit on a clone of a working game, keeping the single move that scores above the
 * current score. That move is recorded and applied to the working game, and the next pass starts
 * from the new position. Planning stops as soon as no move improves the score. A probability below
 * 1 randomly skips units, and SetFast narrows each unit's candidates.
 */
using System.Collections.Generic;
using static CallersBane.Gameplay.AiUtil;

namespace CallersBane.Gameplay
{

	public class MovementAi : Ai
	{
		private readonly ScoreEvaluator scoreEval;
		private readonly double probability;
		private bool fast;

		public MovementAi(ScoreEvaluator scoreEval, double probability)
		{
			this.scoreEval = scoreEval;
			this.probability = probability;
		}

		public void SetFast()
		{
			this.fast = true;
		}

		public bool ShouldIterate()
		{
			return false;
		}

		public List<BattleAction> GetActions(Game game)
		{
			PlayerColor scoreColor = game.ActivePlayer.Board.Color;
			List<BattleAction> actions = new List<BattleAction>();
			Game modified = game.CloneForAi();
			int iterateCount = 0;
			while (iterateCount++ < 10)
			{
				double currentScore = scoreEval.Ocillate(modified, scoreColor);
				Tile bestTile = null;
				Unit bestUnit = null;
				foreach (Unit unit in modified.ActivePlayer.Units())
				{
					// A unit is kept with chance about equal to probability; e.g. 0.7 skips
					// roughly 30% of units in each pass, while 1 skips none.
					if (probability < 1 && RandomUtil.Rnd() > probability)
					{
						continue;
					}
					Move moveAbility = unit.MoveAbility();
					if (moveAbility.GetUsagesLeft() <= 0)
					{
						continue;
					}
					SelectableTiles selection = moveAbility.GetSelectableTiles();
					TileSet tiles = selection.Tiles1();
					tiles = GetTiles(tiles, unit);
					if (tiles.IsEmpty())
					{
						continue;
					}
					foreach (Tile tile in tiles)
					{
						Game modifiedMove = modified.CloneForAi();
						ActivateAbility action = new ActivateAbility(moveAbility, unit, tile);
						action.Handle(modifiedMove);
						double score = scoreEval.OcillateOverwriteGame(modifiedMove, scoreColor);
						if (score > currentScore)
						{
							currentScore = score;
							bestTile = tile;
							bestUnit = unit;
						}
					}
				}
				if (bestTile != null)
				{
					actions.Add(new ActivateAbility(bestUnit.MoveAbility(), bestUnit, bestTile));
					// A second ActivateAbility is built to apply the move, so the action returned
					// to the caller is not the one handled on the working game.
					new ActivateAbility(bestUnit.MoveAbility(), bestUnit, bestTile).Handle(modified);
				}
				else
				{
					return actions;
				}
			}
			return actions;
		}

		private TileSet GetTiles(TileSet tiles, Unit unit)
		{
			if (!fast)
			{
				return tiles;
			}
			// Fast mode keeps only the first tile found in the row above and the first in the row
			// below; a row marker set to -1 stops further matches. E.g. a unit on row 2 keeps at
			// most one tile from row 1 and one from row 3, and drops same-row tiles.
			int currRow = unit.Tile().Position.Row;
			int upRow = currRow - 1;
			int downRow = currRow + 1;
			TileSet moveTiles = new TileSet();
			foreach (Tile tile in tiles)
			{
				if (tile.Position.Row == upRow)
				{
					moveTiles.Add(tile);
					upRow = -1;
					continue;
				}
				if (tile.Position.Row == downRow)
				{
					moveTiles.Add(tile);
					downRow = -1;
					continue;
				}
			}
			return moveTiles;
		}
	}
}
