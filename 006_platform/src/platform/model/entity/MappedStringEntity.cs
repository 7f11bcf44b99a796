/*
 * Maps string keys to string values from string_map, with the key itself as the id. The entity is
 * marked immutable and cached in the read-only "Eternal" region, and it is read either by key
 * through Find or all at once through All.
 */
using System;
using System.Collections.Generic;
using javax.persistence;
using org.hibernate.annotations;

namespace platform.model.entity {
  [Entity]
  [Table("string_map")]
  [Immutable]
  [Cache(CacheConcurrencyStrategy.READ_ONLY, region = "Eternal")]
  public class MappedStringEntity : BaseEntity<String> {
    static Dao<MappedStringEntity, String> dao = new Dao<MappedStringEntity, String>();

    [Id]
    String key;

    String value;

    public override String Id() {
      return key;
    }

    public static MappedStringEntity Find(String key) {
      return dao.FindById(key);
    }

    public static List<MappedStringEntity> All() {
      return dao.FindAll();
    }

    public void Save() {
      dao.Save(this);
    }

  }
}
