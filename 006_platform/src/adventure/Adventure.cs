/*
 * Runs one adventure for a player: it wraps the stored adventure record with its mobs and items
 * and carries out moves on the map grid. Move rejects the step if the player is in a battle, if
 * the target is not a neighbour, or if the tile is off the map or not walkable. It then saves the
 * new position, turn count and newly seen tiles, and finds any mob on that tile as the encounter.
 * It also revives mobs that have stayed dead long enough and posts the result to the player. Items
 * map to the static Item definitions, and their setup rules are gathered from there.
 */
using System.Collections.Generic;
using platform.model.entity.adventure;
using adventure.item;
using CallersBane.Gameplay;
using platform.util;
using platform.message.adventure;
using platform.service;
using platform.service.server;
using platform.model.entity;
using platform.message;
using java.lang;
using IllegalActionException = platform.util.IllegalActionException;

namespace adventure
{

  public class Adventure
  {

    internal readonly AdventureEntity entity;

    internal readonly List<AdventureMobEntity> mobs;
    internal readonly List<AdventureItemEntity> items;

    private readonly Pos playerPos;

    /// <summary>
    /// Marks the tiles within two steps of the stored position as discovered, then saves the
    /// record.
    /// </summary>
    public Adventure(AdventureEntity entity, List<AdventureMobEntity> mobs, List<AdventureItemEntity> items)
    {
      this.entity = entity;
      this.mobs = mobs;
      this.items = items;

      this.playerPos = new Pos(entity.x, entity.y);
      UpdateVisibleTiles(playerPos);
      entity.Save();
    }

    public void Move(Profile p, Pos target)
    {
      if (ServerGameRegistry.GetServerGameInfo(p.name) != null) {
        throw new IllegalActionException("Trying to move while in battle mode.");
      }
      if (!Pos.IsAdjacent(entity.x, entity.y, target)) {
        throw new IllegalActionException("Trying to move to a non adjacent tile - or the current.");
      }
      // The IsOnMap test comes first, so GetTile is never asked for a tile off the map.
      AdventureTileTypeEntity targetTile = entity.map.IsOnMap(target) ? GetTile(target) : null;
      if (targetTile == null || !targetTile.IsWalkable()) {
        throw new IllegalActionException("Trying to move to a non walkable tile.");
      }
      entity.SetPosition(target);
      // The position is set before the visibility update and FindEncounter, because both read
      // entity.x and entity.y.
      entity.IncTurn();
      List<MapPos> newDiscovered = UpdateVisibleTiles(target);
      entity.Save();
      List<AdventureMobEntity> visibleMobs = new List<AdventureMobEntity>();
      AdventureMobEntity encounter = FindEncounter();
      foreach (AdventureMobEntity mob in mobs)
      {
        // Visibility alone decides this, so killed mobs in view are included too.
        if (entity.IsVisible(mob.GetPos()))
        {
          visibleMobs.Add(mob);
        }
        if (mob != encounter) {
          // The encountered mob is skipped. A mob killed on turn 10 comes back on the first move
          // where Turn() is 16 or more.
          if (mob.IsKilled() && entity.Turn() > mob.KilledTurn() + 5) {
            mob.Resurrect();
            mob.Save();
          }
        }
      }
      MessageCenter.Post(new AdventureMoveResponse(target, targetTile, encounter, visibleMobs, GetWalkable(target), newDiscovered), p);
    }

    public List<Setup> GetSetupRules() {
      List<Setup> setupRules = new List<Setup>();
      // Rules are joined in item order, and an item listed twice adds its rules twice.
      foreach (Item item in Items()) {
        setupRules.AddRange(item.setupRules);
      }
      return setupRules;
    }

    public List<Item> Items() {
      List<Item> items = new List<Item>();
      foreach (AdventureItemEntity ie in this.items) {
        // FindItem throws AssertionError for an id that is not registered.
        items.Add(adventure.item.Items.FindItem(ie.adventureItemTypeId));
      }
      return items;
    }

    public List<Pos> GetWalkable(Pos target) {
      return FilterWalkable(Pos.GetAdjacent(target));
    }

    public List<Pos> GetWalkable() {
      return GetWalkable(new Pos(entity.x, entity.y));
    }

    public Pos PlayerPos() {
      return playerPos;
    }

    public List<MapPos> GetDiscovered() {
      return entity.Discovered();
    }

    private AdventureTileTypeEntity GetTile(Pos pos) {
      return AdventureTileTypeService.Get(entity.map.GetTileId(pos));
    }

    public string GetMapName() {
      return entity.map.name;
    }

    public List<AdventureMobEntity> Mobs() {
      return mobs;
    }

    public int Turn() {
      return entity.Turn();
    }

    /// <summary>
    /// Returns the first mob in list order that stands on the player's tile, killed or not, or null
    /// if there is none.
    /// </summary>
    public AdventureMobEntity FindEncounter() {
      foreach (AdventureMobEntity mob in mobs)
      {
        if (mob.X() == entity.x && mob.Y() == entity.y)
        {
          return mob;
        }
      }
      return null;
    }

    public List<Pos> FilterWalkable(List<Pos> poses) {
      List<Pos> walkable = new List<Pos>();
      foreach (Pos pos in poses) {
        if (entity.map.IsOnMap(pos) && GetTile(pos).IsWalkable()) {
          walkable.Add(pos);
        }
      }
      return walkable;
    }

    public List<MapPos> UpdateVisibleTiles(Pos fromPos) {
      // With radius 2 on this six-neighbour grid, this covers 1 + 6 + 12 = 19 positions.
      ICollection<Pos> visiblePoses = Pos.GetWithin(fromPos, 2);
      return entity.MergeDiscovered(visiblePoses);
    }

    public long Id() {
      return entity.Id().Value;
    }
  }

}
