/*
 * An adventure item definition: its short id, the stored item type looked up by that id when it is
 * built, and its own copy of the setup rules.
 */
using System.Collections.Generic;
using CallersBane.Gameplay;
using platform.model.entity.adventure;

namespace adventure.item {

public class Item {
  public readonly short id;
  public readonly AdventureItemTypeEntity type;
  public readonly List<Setup> setupRules;

  public Item(short itemId, params Setup[] setupRules) {
    this.id = itemId;
    this.type = AdventureItemTypeEntity.Find(itemId);
    this.setupRules = new List<Setup>(setupRules);
  }
}
}
