/*
 * Replies to the sender with the map name of their current adventure, or with an empty name when
 * the service finds none.
 */
using platform.service;

namespace platform.message.adventure {
  public class AdventureCurrent : AdventureMessage
  {
    public string mapName;

    public override Message Handle()
    {
      global::adventure.Adventure adventure = AdventureService.GetAdventure(sender);

      if(adventure == null) {
        mapName = "";
        return this;
      }
      mapName = adventure.GetMapName();
      return this;
    }
  }
}
