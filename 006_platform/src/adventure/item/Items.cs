/*
 * A static registry of every adventure item, keyed by short id and filled once by the static
 * constructor. Each Add builds an Item, and that looks up its stored item type at that moment. So
 * the first use of Items triggers all those lookups. FindItem throws AssertionError for any id
 * that was never added.
 */
using java.lang;
using java.util;
using adventure.item;
using CallersBane.Gameplay;
using platform.model.entity.adventure;
using platform.service;

namespace adventure.item
{
  public class Items
  {
    private static readonly JavaHashMap<short, Item> items = new JavaHashMap<short, Item>();

    public static Item FindItem(short id) {
      Item item = items.Get(id);
      if (item == null) {
        throw new java.lang.AssertionError("Item doesn't exist, id: " + id);
      }
      return item;
    }

    /// <summary>
    /// Put returns the value it replaced, so a non-null result means the id is already taken.
    /// </summary>
    private static Item Add(int itemId, params Setup[] setups) {
      short id = (short)itemId;
      Item item = new Item(id, setups);
      if (items.Put(id, item) != null) {
        throw new java.lang.AssertionError("Trying to add two adventure items with the same id: " + itemId);
      }
      return item;
    }

    /// <summary>
    /// Shorthand for the unit filters that pick the player's side, the AI's side, or both.
    /// </summary>
    private static UnitFilter Human() { return CallersBane.Gameplay.Targets.Human(); }
    private static UnitFilter Ai() { return CallersBane.Gameplay.Targets.Ai(); }
    private static UnitFilter Both() { return CallersBane.Gameplay.Targets.Both(); }

    /// <summary>
    /// This runs once, before Items is first used. An exception here, such as a duplicate id, makes
    /// the type unusable from then on.
    /// </summary>
    static Items() {
      Add(2, new IncApSetup(Human()));
      Add(3, new IdolsSetup(Target.P2, 9));
      Add(4, new IncHpSetup(Human()));
      Add(5, new IdolsSetup(Target.P1, 11));
      Add(6, new ModBaseCdSetup(Ai(), 1));
      Add(7, new ModBaseCdSetup(Human(), -1));
      Add(8, new ModCdSetup(Ai(), 1));
      Add(9, new ModCdSetup(Human(), -1));
      Add(10, new HasteSetup(Both()));
      Add(11, new RelentlessSetup(Human().AttackRule()));
      Add(12, new PiercingSetup(Human().DistanceAttack()));
      Add(13, new CurseSetup(Ai()));
      Add(14, new PoisonImmunitySetup(Human()));
      Add(15, new NonCombatArmorSetup(Human()));
      Add(16, new ArmorSetup(Both()));
      Add(17, new ArmorSetup(Human()));
      Add(18, new AddMoveSetup(Both(), 1));
      Add(19, new AddMoveSetup(Human(), 1));
      Add(20, new SpikySetup(Both()));
      Add(21, new SpikySetup(Human()));
      Add(23, new IncHpSetup(Human().Structures()));
      Add(24, new IncHpSetup(Human().Creatures()));
      Add(25, new DamageUnitSetup(Ai().Creatures()));
      Add(26, new ResourcesSetup(Target.P1, 1));
      Add(27, new SlayerSetup(Both().Creatures()));
      Add(28, new SlayerSetup(Human().Creatures()));
      Add(29, new InspireApSetup(Both().Creatures()));
      Add(30, new InspireApSetup(Human().Creatures()));
      Add(31, new InspireCdSetup(Both().Creatures().AcEnabled()));
      Add(32, new DrawScrollPillageSetup(Both().Creatures()));
      Add(33, new DominionApSetup(Human().Creatures()));
    }
  }
}
