/*
 * Fills an adventure with mobs by scanning every map cell row by row. On each lair tile it saves
 * one new mob of a randomly chosen type at that cell.
 */
using java.lang;
using platform.service;
using platform.model.entity.adventure;


namespace adventure {

public class MobPopulator {

  public void CreateMobs(AdventureEntity ae) {
    AdventureMapEntity map = ae.map;
    for (int y = 0; y < map.height; y++) {
      for (int x = 0; x < map.width; x++) {
        var pos = new Pos(x, y);
        if (AdventureTileTypeService.Get(map.GetTileId(pos)).IsLair()) {
          AdventureMobEntity ame = new AdventureMobEntity(AdventureMobTypeService.GetRandom().id.Value, ae.id.Value, x, y, false);
          ame.Save();
        }
      }
    }
  }
}
}
