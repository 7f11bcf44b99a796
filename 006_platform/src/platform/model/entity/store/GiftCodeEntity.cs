/*
 * Stores redeemable gift codes, keyed by the code text, and each code names the item type and ref
 * id that it grants. Claim stamps the claiming profile and the database time only in memory, so
 * Save must follow to persist the claim. HasUnlockedGiftCodeOfType asks whether a profile already
 * holds a claimed code for the same type and ref id.
 */
using System;

using java.util;

using javax.persistence;

using platform.model.entity;
using platform.util;

namespace platform.model.entity.store {
  [Entity]
  [NamedQuery("GiftCodeEntity.findClaimedOfType", "SELECT e FROM GiftCodeEntity e WHERE e.profileId=? AND e.itemType=? AND e.refId=?")]
  [Table("gift_codes")]
  public class GiftCodeEntity: BaseEntity<String> {

    private static Dao<GiftCodeEntity, String> dao = new Dao<GiftCodeEntity, String> ();

    static GiftCodeEntity() {
      // SELECT e FROM GiftCodeEntity e WHERE e.profileId=? AND e.itemType=? AND e.refId=?
      NamedQueries.Register("GiftCodeEntity.findClaimedOfType", (em, p) =>
          em.Query<GiftCodeEntity>()
            .Where(r => Sql.Eq(r["profileId"], p[1]) && Sql.Eq(r["itemType"], p[2]) && Sql.Eq(r["refId"], p[3]))
            .GetResultList()
      );
    }

    [Id]
    String code;
    [Column("item_type")]
    [Enumerated(EnumType.STRING)]
    StoreItemEntity.ItemType? itemType = null;
    [Column("ref_id")]
    long? refId;
    [Column("profile_id")]
    int? profileId;
    [Temporal(TemporalType.TIMESTAMP)]
    Calendar claimed;

    string description;

    public static GiftCodeEntity Find(string id) {
      return dao.FindById(id);
    }

    /// <summary>
    /// True when at least one code row links this profile to the item type and ref id of gce, which
    /// includes gce itself once this profile has claimed and saved it.
    /// </summary>
    public static bool HasUnlockedGiftCodeOfType(Profile profile, GiftCodeEntity gce) {
      return dao.FindByNamedQuery("GiftCodeEntity.findClaimedOfType", profile.Id(), gce.itemType, gce.refId).Count != 0;
    }

    public GiftCodeEntity() {}

    public GiftCodeEntity(string code, StoreItemEntity.ItemType? itemType, long? refId, string desc) {
      this.code = code;
      this.itemType = itemType;
      this.refId = refId;
      this.description = desc;
    }

    public override String Id() {
      return code;
    }

    public StoreItemEntity.ItemType? ItemType() {
      return itemType;
    }

    public long? RefId() {
      return refId;
    }

    public int? ProfileId() {
      return profileId;
    }

    public void Claim(Profile profile) {
      profileId = profile.Id();
      // The new calendar starts at local time and is then overwritten with the milliseconds from
      // Time.DatabaseNow().
      claimed = new GregorianCalendar();
      claimed.SetTimeInMillis(Time.DatabaseNow());
    }

    public GiftCodeEntity Save() {
      return dao.Save(this);
    }

    public String Code() {
      return code;
    }
  }
}
