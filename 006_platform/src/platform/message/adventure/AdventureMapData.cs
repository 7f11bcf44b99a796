/*
 * Returns the layout of the sender's stored adventure map, which is a flat tile array with its
 * width and height, together with the lists of adventure tile types and mob types from their
 * services; it fails when no adventure entity exists.
 */
using platform.model.entity.adventure;
using System.Collections.Generic;
using platform.service;

namespace platform.message.adventure {
  public class AdventureMapData : AdventureMessage {

    internal int[] tiles;
    internal int width,height;
    internal IList<AdventureTileTypeEntity> tileTypes;
    internal IList<AdventureMobTypeEntity> mobTypes;
    public override Message Handle() {
      // Reads the persisted adventure entity, not the live adventure that the other adventure
      // messages ask AdventureService for.
      AdventureEntity adventure = AdventureEntity.Find(sender);
      if(adventure == null) return Fail("The profile has no adventure (trying to get map data).");

      tiles = adventure.map.Tiles();
      // Width and height go with the flat tile array, which does not carry the map's shape on its
      // own.
      width = adventure.map.width;
      height = adventure.map.height;
      tileTypes = AdventureTileTypeService.GetAll();
      mobTypes = AdventureMobTypeService.GetAll();

      return this;
    }
  }
}
