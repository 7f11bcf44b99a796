/*
 * Maps the store_bundles table, whose rows are keyed by an id and a part id, and expands one
 * bundle id into its member items. Find runs the registered findItems query for all rows that
 * share an id. ToStoreItems wraps each of those rows in a TokenStoreItemEntity that cannot be
 * saved. BundleId is the composite key, with equality and hashing over both of its parts.
 */
using System;
using System.Collections.Generic;
using javax.persistence;
using platform.model.entity;

namespace platform.model.entity.store {
  [Table ("store_bundles")]
  [NamedQuery("BundleEntity.findItems", "SELECT be FROM BundleEntity be WHERE be.id=?")]
  [Entity]
  [IdClass(typeof(BundleId))]
  public class BundleEntity: BaseEntity<BundleId> {
    private static Dao<BundleEntity, BundleId> dao = new Dao<BundleEntity, BundleId>();

    static BundleEntity() {
      // SELECT be FROM BundleEntity be WHERE be.id=?
      NamedQueries.Register("BundleEntity.findItems", (em, p) =>
          em.Query<BundleEntity>()
            .Where(r => Sql.Eq(r["id"], p[1]))
            .GetResultList()
      );
    }

    /// <summary>
    /// Every part of one bundle shares this id, and together with partId it forms the key that Id()
    /// packs into a BundleId.
    /// </summary>
    [Id]
    long? id;
    [Id]
    [Column("part_id")]
    long? partId;
    [Column("item_type")]
    [Enumerated(EnumType.STRING)]
    StoreItemEntity.ItemType? itemType = null;
    [Column("ref_id")]
    long? refId;

    /// <summary>
    /// Returns every part row of the bundle, possibly as an empty list, and parameter 1 is the
    /// value that the registered lambda compares with the id column.
    /// </summary>
    public static List<BundleEntity> Find(long? id) {
      return Dao.EntityManager().CreateNamedQuery<BundleEntity>("BundleEntity.findItems").SetParameter(1, id).GetResultList();
    }

    public static List<StoreItemEntity> ToStoreItems(long? id) {
      List<StoreItemEntity> entities = new List<StoreItemEntity>();
      List<BundleEntity> bundles = Find(id);
      foreach(BundleEntity bundle in bundles) {
        // Each token keeps the bundle id as its own id and has zero gold cost, no profile and no
        // expiry, so IsPublic() is true for it.
        entities.Add(new TokenStoreItemEntity(bundle.id, bundle.GetItemType(), bundle.GetRefId(), 0, null, null));
      }
      return entities;
    }

    public override BundleId Id() {
      return new BundleId(id, partId);
    }

    public StoreItemEntity.ItemType? GetItemType() {
      return itemType;
    }

    public long? GetRefId() {
      return refId;
    }
  }

	[Embeddable]
	public class BundleId: java.util.IJavaHashCode {
      internal long? id;
      internal long? partId;

      public BundleId() {}

      public BundleId(long? id, long? partId) {
        this.id = id;
        this.partId = partId;
      }

      #region IJavaEquals

      public override bool Equals(Object obj) {
        if (!(obj is BundleId)) {
          return false;
        }

        BundleId that = (BundleId) obj;

        return (id == that.id) && (partId == that.partId);
      }

      #endregion

      #region IJavaHashCode

      public override int GetHashCode() {
        return JavaHashCode();
      }

      public int JavaHashCode() {
        // Example: if a and b are the hashes of id and partId, the result is 83*(83*7+a)+b, that
        // is 48223+83a+b, and two null parts give 48223.
        int hash = 7;
        hash = 83 * hash + (id != null ? java.util.JavaHash.HashCode(id.Value) : 0);
        hash = 83 * hash + (partId != null ? java.util.JavaHash.HashCode(partId.Value) : 0);
        return hash;
      }
      #endregion
    }
}
