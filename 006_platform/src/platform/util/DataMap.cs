/*
 * Stores up to two board positions in order and turns them back into tiles of a given game through
 * GameUtil.TileFor. ToGameplay converts the stored positions into the gameplay DataMap.
 */
using System;
using System.Collections.Generic;
using CallersBane.Gameplay;

namespace platform.util
{
	public class DataMap
	{
		private readonly List<CallersBane.Gameplay.PositionColor> positions = new List<CallersBane.Gameplay.PositionColor>();

		public DataMap()
		{
		}

		public DataMap(CallersBane.Gameplay.PositionColor pc1, CallersBane.Gameplay.PositionColor pc2)
		{
			// Null arguments are skipped rather than stored. If pc1 is null and pc2 is set, pc2
			// becomes Pos1.
			if (pc1 != null)
			{
				this.positions.Add(pc1);
			}
			if (pc2 != null)
			{
				this.positions.Add(pc2);
			}
		}

		public DataMap(Tile tile1, Tile tile2)
		{
			// The tile constructor rejects a lone second tile, so a stored single position here
			// always comes from tile1.
			if (tile1 == null && tile2 != null)
			{
				throw new System.ArgumentException("tile1 is null and tile2 is not");
			}
			if (tile1 != null)
			{
				this.positions.Add(new CallersBane.Gameplay.PositionColor(tile1.Position, tile1.Board.Color));
			}
			if (tile2 != null)
			{
				this.positions.Add(new CallersBane.Gameplay.PositionColor(tile2.Position, tile2.Board.Color));
			}
		}

		public CallersBane.Gameplay.PositionColor Pos1()
		{
			if (this.positions.Count == 0)
			{
				return null;
			}
			return this.positions[0];
		}

		public CallersBane.Gameplay.PositionColor Pos2()
		{
			if (this.positions.Count < 2)
			{
				return null;
			}
			return this.positions[1];
		}

		public Tile Tile1(battle.Game game)
		{
			if (this.positions.Count == 0)
			{
				return null;
			}
			return battle.GameUtil.TileFor(game, this.positions[0]);
		}

		public Tile Tile2(battle.Game game)
		{
			if (this.positions.Count < 2)
			{
				return null;
			}
			return battle.GameUtil.TileFor(game, this.positions[1]);
		}

		/// <summary>
		/// The result has 0 to 2 tiles. A null from TileFor is left out, so index 0 of the result
		/// is not always Tile1.
		/// </summary>
		public List<Tile> Tiles(battle.Game game)
		{
			Tile tile = this.Tile1(game);
			Tile tile2 = this.Tile2(game);
			if (tile == null && tile2 == null)
			{
				return new List<Tile>();
			}
			List<Tile> list = new List<Tile>();
			if (tile != null)
			{
				list.Add(tile);
			}
			if (tile2 != null)
			{
				list.Add(tile2);
			}
			return list;
		}

		/// <summary>
		/// A null map gives an empty list instead of throwing.
		/// </summary>
		public static List<Tile> Tiles(battle.Game game, DataMap data)
		{
			if (data == null)
			{
				return new List<Tile>();
			}
			return data.Tiles(game);
		}

		public static CallersBane.Gameplay.DataMap ToGameplay(battle.Game game, DataMap data)
		{
			if (data == null)
			{
				return null;
			}
			return new CallersBane.Gameplay.DataMap(data.Tile1(game), data.Tile2(game));
		}
	}
}
