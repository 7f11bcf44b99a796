/*
 * Defines the store catalogue: offered items, records of which profile bought which item, a fixed
 * table of item types and an in-memory token item. A StoreItemEntity holds its StoreItemTypeEntity
 * row, which is looked up by enum when the item is built. The item is public when it has no
 * profile id and personal otherwise. Static methods run the query lambdas that the static
 * constructors register under the names of the NamedQuery attributes, passing their arguments as
 * positional parameters. Purchases are separate rows that pair a profile id with an item id, and
 * both item and purchase rows can be deleted per profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using javax.persistence;

using org.hibernate.annotations;

using platform.model.entity;
using platform.util;

using Calendar = java.util.Calendar;

namespace platform.model.entity.store {

  [Entity]
  [NamedQuery("StoreItemEntity.findItemsForAll", "SELECT s FROM StoreItemEntity s WHERE s.profileId IS NULL ORDER BY itemType, id DESC")]
  [NamedQuery("StoreItemEntity.findItems", "SELECT s FROM StoreItemEntity s WHERE s.profileId = ? ORDER BY itemType, id DESC")]
  [NamedQuery("StoreItemEntity.deleteAllFor", "DELETE FROM StoreItemEntity s WHERE s.profileId=?")]
  [NamedQuery("StoreItemEntity.findByType", "SELECT s FROM StoreItemEntity s WHERE s.itemType.id= ?")]
  [NamedQuery("StoreItemEntity.findByRefId", "SELECT s FROM StoreItemEntity s WHERE s.refId=?")]
  [Table("store_items")]
  [Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region = "Lobby")]
  public class StoreItemEntity: BaseEntity<long?> {

    private static Dao<StoreItemEntity, long?> dao = new Dao<StoreItemEntity, long?> ();

    static StoreItemEntity() {
      // Returns only public items, ordered by the position of their item type and then by highest
      // id first.
      NamedQueries.Register("StoreItemEntity.findItemsForAll", (em, p) =>
          em.Query<StoreItemEntity>()
            .Where(r => r["profileId"] == null)
            .OrderBy(r => ItemTypeOrder(em, r), false)
            .OrderByDesc("id")
            .GetResultList()
      );
      // Uses the same ordering as above but is limited to the personal items of one profile.
      NamedQueries.Register("StoreItemEntity.findItems", (em, p) =>
          em.Query<StoreItemEntity>()
            .Where(r => Sql.Eq(r["profileId"], p[1]))
            .OrderBy(r => ItemTypeOrder(em, r), false)
            .OrderByDesc("id")
            .GetResultList()
      );
      // Registered with RegisterUpdate and run by DeleteAllFor through ExecuteNamedQuery, it
      // deletes every item row whose profile id equals the given value.
      NamedQueries.RegisterUpdate("StoreItemEntity.deleteAllFor", (em, p) =>
          // the following line is translated from
          // DELETE FROM StoreItemEntity s WHERE s.profileId=?
          em.Query<StoreItemEntity>()
            .Where(r => Sql.Eq(r["profileId"], p[1]))
            .Delete()
      );
      // Compares the item_type column directly with the enum argument, because the id of a type
      // row is the enum itself.
      NamedQueries.Register("StoreItemEntity.findByType", (em, p) =>
          // the following line is translated from 
          // SELECT s FROM StoreItemEntity s WHERE s.itemType.id= ?
          em.Query<StoreItemEntity>()
            .Where(r => Sql.Eq(r["itemType"], p[1]))
            .GetResultList()
      );
      NamedQueries.Register("StoreItemEntity.findByRefId", (em, p) =>
          // SELECT s FROM StoreItemEntity s WHERE s.refId= ?
          em.Query<StoreItemEntity>()
            .Where(r => Sql.Eq(r["refId"], p[1]))
            .GetResultList()
      );
    }

    /// <summary>
    /// Turns the item type of a row into its index within the Members list of the item_type column,
    /// so sorting follows that list's order rather than the text. A type that is not in the list
    /// gives -1, and a null type stays null.
    /// </summary>
    private static object ItemTypeOrder(EntityManager em, Row r) {
      object item = r["itemType"];
      return item != null
        ?  (object)(long)Array.IndexOf(em.Database.Table("store_items").Schema.Column("item_type").Members, (string)item)
        :  null;
    }

    /// <summary>
    /// The numeric values follow declaration order, from CARD_FACE_DOWN = 0 to LIMITED_ENTRANCE_FEE
    /// = 13, and SortValue falls back to them.
    /// </summary>
    public enum ItemType {
      CARD_FACE_DOWN, CARD_PACK, CARD_PACK_NEW, CARD_DECAY, CARD_ORDER, CARD_GROWTH, CARD_ENERGY, CARD_FACE_UP,
      DECK, AVATAR, AVATAR_OUTFIT, IDOL, BUNDLE, LIMITED_ENTRANCE_FEE
    }

    [Id]
    [GeneratedValue]
    long? id;
    /// <summary>
    /// Loaded as a full StoreItemTypeEntity, and the type cannot change after insert because the
    /// join column is not updatable.
    /// </summary>
    [ManyToOne(optional = false)]
    [JoinColumn("item_type", nullable = false, updatable = false)]
    StoreItemTypeEntity itemType;
    [Column("ref_id")]
    long? refId;
    [Column("cost_gold")]
    int costGold;
    /// <summary>
    /// Null marks an item that is offered to everyone, and a value ties the item to the personal
    /// store of one profile.
    /// </summary>
    [Column("profile_id")]
    int? profileId;
    [Temporal(TemporalType.TIMESTAMP)]
    Calendar expires;

    public static List<StoreItemEntity> FindAllDeckItems() {
      return dao.FindByNamedQuery("StoreItemEntity.findByType", ItemType.DECK);
    }

    /// <summary>
    /// Uses the same type query as FindAllDeckItems but asks for a single item.
    /// </summary>
    public static StoreItemEntity FindLimitedStoreItem() {
      return dao.FindOneByNamedQuery("StoreItemEntity.findByType", ItemType.LIMITED_ENTRANCE_FEE);
    }

    public static StoreItemEntity FindByRefId(long? refId) {
      return dao.FindOneByNamedQuery("StoreItemEntity.findByRefId", refId);
    }

    public StoreItemEntity() {
    }

    /// <summary>
    /// Constructor for new rows: it passes a null id so that the generated value is assigned on
    /// save.
    /// </summary>
    public StoreItemEntity(ItemType? itemType, long? refId, int costGold, Profile profile, Calendar expires) : this(null, itemType, refId, costGold, profile, expires) { }

    protected StoreItemEntity(long? id, ItemType? itemType, long? refId, int costGold, Profile profile, Calendar expires) {
      this.id = id;
      // Loads the type row by its enum key, and the entity keeps that row rather than the enum.
      this.itemType = StoreItemTypeEntity.Find(itemType);
      this.refId = refId;
      this.costGold = costGold;
      // A null profile gives a null profile id, which makes the item public.
      this.profileId = profile?.Id();
      this.expires = expires;
    }

    public override long? Id() {
      return id;
    }

    public ItemType GetItemType() {
      // Reads the enum from the key of the type row, and Value throws InvalidOperationException if
      // that key is null.
      return itemType.Id().Value;
    }

    public string ItemName() {
      return itemType.Name();
    }

    public bool CanPurchaseMoreThanOnce() {
      // Face-up cards, decks, idols, avatars and outfits can be bought only once, and every other
      // type, including a null type id, returns true.
      return
          itemType.Id() != ItemType.CARD_FACE_UP &&
          itemType.Id() != ItemType.DECK &&
          itemType.Id() != ItemType.IDOL &&
          itemType.Id() != ItemType.AVATAR &&
          itemType.Id() != ItemType.AVATAR_OUTFIT;
    }

    public long? RefId() {
      return refId;
    }

    public int CostGold() {
      return costGold;
    }

    public int? ProfileId() {
      return profileId;
    }

    public Calendar Expires() {
      return expires;
    }

    public bool IsPublic() {
      return profileId == null;
    }

    public virtual StoreItemEntity Save() {
      return dao.Save(this);
    }

    public string Description() {
      return itemType.Description();
    }

    public void Delete() {
      dao.Delete(this);
    }

    public bool IsCard() {
      return itemType.Id().Value.IsCard();
    }

    public long SortValue() {
      // Example: a face-up card that costs 300 gold sorts at 300.
      if (this.GetItemType() == ItemType.CARD_FACE_UP) {
        return this.CostGold();
      } else if (this.GetItemType() == ItemType.AVATAR_OUTFIT || this.GetItemType() == ItemType.AVATAR) {
        // Avatars, outfits and decks sort by their negated id, so id 42 gives -42 and higher ids
        // come first in ascending order. The id must be set, or Value throws.
        return (-this.Id().Value);
      } else if (this.GetItemType() == ItemType.DECK) {
        return (-this.Id().Value);
      }
      // Other types fall back to their enum number, so CARD_PACK gives 1 and BUNDLE gives 12.
      return (int)this.GetItemType();
    }
    #region DAO
    public static StoreItemEntity FindItem(long? itemId) {
      return dao.FindById(itemId);
    }

    public static List<StoreItemEntity> FindItemsForAll() {
      return dao.FindByNamedQuery("StoreItemEntity.findItemsForAll");
    }

    public static List<StoreItemEntity> FindPersonalItems(Profile profile) {
      return dao.FindByNamedQuery("StoreItemEntity.findItems", profile.Id());
    }

    /// <summary>
    /// Removes all store items bound to this profile with one query, without loading them.
    /// </summary>
    public static void DeleteAllFor(Profile profile) {
      dao.ExecuteNamedQuery("StoreItemEntity.deleteAllFor", profile.Id());
    }
    #endregion

  }

  /// <summary>
  /// Records that a profile bought a store item. IsPurchased checks these rows, and DeleteAllFor
  /// clears them for one profile.
  /// </summary>
  [Entity]
  [NamedQuery("StoreItemPurchaseEntity.find", "SELECT s FROM StoreItemPurchaseEntity s WHERE s.profileId=? AND s.itemId=?")]
  [NamedQuery("StoreItemPurchaseEntity.deleteAllFor", "DELETE FROM StoreItemPurchaseEntity s WHERE s.profileId=?")]
  [Table("store_items_purchases")]
  public class StoreItemPurchaseEntity: BaseEntity<long?> {

    private static Dao<StoreItemPurchaseEntity, long?> dao = new Dao<StoreItemPurchaseEntity, long?> ();

    static StoreItemPurchaseEntity() {
      // The following line is translated
      // SELECT s FROM StoreItemPurchaseEntity s WHERE s.profileId=? AND s.itemId=?
      NamedQueries.Register("StoreItemPurchaseEntity.find", (em, p) =>
          em.Query<StoreItemPurchaseEntity>()
            .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["itemId"], p[2]))
            .GetResultList()
        );

      NamedQueries.RegisterUpdate("StoreItemPurchaseEntity.deleteAllFor", (em, p) =>
          // the following line is translated from
          // DELETE FROM StoreItemPurchaseEntity s WHERE s.profileId=?
          em.Query<StoreItemPurchaseEntity>()
            .Where(r => Sql.Eq(r["profileId"], p[1]))
            .Delete()
      );
    }

    [Id]
    [GeneratedValue]
    long? id;
    [Column("profile_id")]
    int? profileId;
    [Column("item_id")]
    long? itemId;

    public static StoreItemPurchaseEntity Find(long? id) {
      return dao.FindById(id);
    }

    public StoreItemPurchaseEntity() {}

    public StoreItemPurchaseEntity(Profile profile, long? itemId) {
      this.profileId = profile.Id();
      this.itemId = itemId;
    }

    public int? ProfileId() {
      return profileId;
    }

    public override long? Id() {
      return id;
    }

    public StoreItemPurchaseEntity Save() {
      return dao.Save(this);
    }

    public static bool IsPurchased(Profile profile, long itemId) {
      // Counts matching rows with a query built here rather than with the registered find query,
      // and any count above zero means the item was bought.
      return dao.Query().Where(r => Sql.Eq(r["profileId"], profile.Id()) && Sql.Eq(r["itemId"], itemId)).Count() > 0;
    }

    public static void DeleteAllFor(Profile profile) {
      dao.ExecuteNamedQuery("StoreItemPurchaseEntity.deleteAllFor", profile.Id());
    }

    public long? ItemId() {
      return itemId;
    }
  }

  /// <summary>
  /// Lookup table of item types, marked immutable and held in a read-only cache region, whose key
  /// is the ItemType enum stored as its name string.
  /// </summary>
  [Entity]
  [Table("store_item_types")]
  [Immutable]
  [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
  public class StoreItemTypeEntity: BaseEntity<StoreItemEntity.ItemType?> {

    private static Dao<StoreItemTypeEntity, StoreItemEntity.ItemType?> dao = new Dao<StoreItemTypeEntity, StoreItemEntity.ItemType?> ();

    [Id]
    [Enumerated(EnumType.STRING)]
    StoreItemEntity.ItemType? id;
    string name;
    string description;

    /// <summary>
    /// Internal, so only code in this assembly, such as the StoreItemEntity constructor, resolves
    /// type rows.
    /// </summary>
    internal static StoreItemTypeEntity Find(StoreItemEntity.ItemType? itemType) {
      return dao.FindById(itemType);
    }

    public override StoreItemEntity.ItemType? Id() {
      return id;
    }

    public string Name() {
      return name;
    }

    public string Description() {
      return description;
    }
  }

  /// <summary>
  /// An in-memory store item built from bundle parts, which uses the protected constructor to keep
  /// a given id.
  /// </summary>
  public class TokenStoreItemEntity: StoreItemEntity {

    public TokenStoreItemEntity(long? id, ItemType? itemType, long? refId, int costGold, Profile profile, Calendar expires): base(id, itemType, refId, costGold, profile, expires) {}

    /// <summary>
    /// Sealed so that no further subclass can turn saving back on, and every Save call throws
    /// IllegalStateException.
    /// </summary>
    public sealed override StoreItemEntity Save() {
      throw new IllegalStateException("Trying to save a TokenStoreItemEntity");
    }
  }
}
