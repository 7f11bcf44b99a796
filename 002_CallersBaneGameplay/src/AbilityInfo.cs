/*
 * Describes one of a unit's abilities as an outgoing update. It carries the unit's tile, the
 * ability id, whether resources suffice, whether it is playable and its targeting data. Fields
 * writes these under fixed wire keys, and Update.ToWire collects them.
 */
using System.Collections.Generic;

namespace CallersBane.Gameplay
{
  public sealed class AbilityInfo : Update
  {
    public readonly Tile UnitPosition;
    public readonly string AbilityId;
    public readonly bool HasEnoughResources;
    public readonly bool IsPlayable;
    public readonly DataInfo Data;

    public AbilityInfo(Tile unitTile, string abilityId, bool hasEnoughResources, bool isPlayable, DataInfo data)
    {
      this.UnitPosition = unitTile;
      this.AbilityId = abilityId;
      this.HasEnoughResources = hasEnoughResources;
      // A shortfall is reported twice: as the false flag and as a "Not enough resources" alert
      // that Update.ToWire sends under "alerts".
      if (!hasEnoughResources)
      {
        AddAlert("Not enough resources");
      }
      this.IsPlayable = isPlayable;
      this.Data = data;
    }

    protected override void Fields(Dictionary<string, object> o)
    {
      o["unitPosition"] = Effect.TileJson(UnitPosition);
      o["abilityId"] = AbilityId;
      o["hasEnoughResources"] = HasEnoughResources;
      o["isPlayable"] = IsPlayable;
      o["data"] = Data.ToWire();
    }
  }
}
