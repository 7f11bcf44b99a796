/*
 * Fills this reply with the sender's avatar and, from their current adventure, the discovered map
 * positions, the player position, the walkable positions and the mobs, or fails when the sender
 * has no adventure.
 */
using System.Collections.Generic;
using platform.model.entity.avatar;
using platform.model.entity.adventure;
using adventure;
using platform.service;

namespace platform.message.adventure {
  public class AdventureData : AdventureMessage
  {
    public Pos position;
    public List<Pos> walkable;
    public AvatarEntity avatar;
    internal List<AdventureMobEntity> mobs;
    internal List<MapPos> discovered;


    public override Message Handle()
    {
      global::adventure.Adventure adventure = AdventureService.GetAdventure(sender);

      // The check comes before any field is set, so no adventure data is assigned when the sender
      // has none.
      if (adventure == null) return Fail("User has no current adventure.");

      avatar     = AvatarEntity.FindOrCreate(sender);
      discovered =  adventure.GetDiscovered();
      position   =  adventure.PlayerPos();
      walkable   =  adventure.GetWalkable();
      mobs       =  adventure.Mobs();

      return this;
    }
  }
}
