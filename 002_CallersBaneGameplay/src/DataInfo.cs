/*
 * Holds targeting data for a card or ability: up to two selectable tile sets, a target area and
 * optional target area groups. Of builds it straight from a SelectableTileRule. ToWire turns it
 * into nested dictionaries and lists, and each tile is serialized with Effect.TileJson.
 */
using System.Collections.Generic;
using System.Linq;

namespace CallersBane.Gameplay
{
  public sealed class DataInfo
  {
    public readonly SelectableTiles SelectableTiles;
    public readonly TargetArea TargetArea;
    public readonly List<TileSet> TargetAreaGroups;

    public DataInfo(SelectableTiles selectableTiles, TargetArea targetArea, List<TileSet> targetAreaGroups)
    {
      this.SelectableTiles = selectableTiles;
      this.TargetArea = targetArea;
      this.TargetAreaGroups = targetAreaGroups;
    }

    public static DataInfo Of(SelectableTileRule rule)
    {
      return new DataInfo(rule.GetSelectableTiles(), rule.GetTargetArea(), rule.TargetAreaGroups());
    }

    public Dictionary<string, object> ToWire()
    {
      List<object> tileSets = new List<object>();
      // Null sets are skipped, so tileSets has zero, one or two entries; a null first set with a
      // non-null second still gives one entry, and the client cannot tell which set it was.
      if (SelectableTiles.Tiles1() != null)
      {
        tileSets.Add(TilesJson(SelectableTiles.Tiles1()));
      }
      if (SelectableTiles.Tiles2() != null)
      {
        tileSets.Add(TilesJson(SelectableTiles.Tiles2()));
      }
      Dictionary<string, object> o = new Dictionary<string, object>
      {
        ["selectableTiles"] = new Dictionary<string, object> { ["tileSets"] = tileSets },
        ["targetArea"] = TargetArea.ToString()
      };
      // Without groups the key is left out entirely instead of being sent as null.
      if (TargetAreaGroups != null)
      {
        o["targetAreaGroups"] = TargetAreaGroups.Select(g => (object)TilesJson(g)).ToList();
      }
      return o;
    }

    /// <summary>
    /// Shared by ToWire for both the selectable sets and each target area group.
    /// </summary>
    internal static List<object> TilesJson(TileSet tiles)
    {
      return tiles.Select(t => (object)Effect.TileJson(t)).ToList();
    }
  }
}
