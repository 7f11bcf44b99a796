/*
 * Describes a tile kind loaded from adventure_tile_types: its type name, movement cost, bitmap and
 * biome. Type maps the stored text to TileType by upper-cased name, and IsLair and IsForest build
 * on it.
 */
using System;
using System.Collections.Generic;
using javax.persistence;

namespace platform.model.entity.adventure
{
  [Entity]
  [Table("adventure_tile_types")]
  public class AdventureTileTypeEntity : BaseEntity<int?>
  {
    private static Dao<AdventureTileTypeEntity, int?> dao = new Dao<AdventureTileTypeEntity, int?>();

    public enum TileType
    {
      CASTLE,
      CITY,
      FIELD,
      FLAT,
      FOREST,
      LAIR,
      MOUNTAIN,
      RUIN,
      SHRINE,
      SWAMP,
      WATER
    }

    [Id]
    int id;
    string type;
    [Column("move_cost")]
    int moveCost;
    string bitmap;
    string biome;

    public static AdventureTileTypeEntity FindFor(int id)
    {
      return dao.FindById(id);
    }

    public static List<AdventureTileTypeEntity> FindAll()
    {
      return dao.FindAll();
    }

    public int MoveCost()
    {
      return moveCost;
    }

    /// <summary>
    /// Parses the text on every call; an unrecognized name fails here.
    /// </summary>
    public TileType Type()
    {
      return java.lang.JavaEnums.ValueOf<TileType>(type.ToUpperInvariant());
    }

    public bool IsLair()
    {
      return Type() == TileType.LAIR;
    }

    public bool IsForest()
    {
      return Type() == TileType.FOREST;
    }

    /// <summary>
    /// Only costs 0 and 1 are walkable; negative costs and costs of 2 or more are not.
    /// </summary>
    public bool IsWalkable()
    {
      return moveCost >= 0 && moveCost < 2;
    }

    public override int? Id()
    {
      return id;
    }

    /// <summary>
    /// Returns the raw stored text, not the TileType name.
    /// </summary>
    public override string ToString()
    {
      return type;
    }
  }
}
