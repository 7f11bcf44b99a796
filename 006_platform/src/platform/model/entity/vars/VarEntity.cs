/*
 * Maps the vars table of string keys and string values, and converts a value on demand to a
 * primitive type with Java-style parsers. Get throws AssertionError when a key is absent, and Set
 * changes a value through an update query.
 */
using System;
using platform.model.entity;
using javax.persistence;

namespace platform.model.entity.vars {

  [Entity]
  [Table("vars")]
  public class VarEntity : BaseEntity<String> {

    private static Dao<VarEntity, string> dao = new Dao<VarEntity, string>();

    [Id]
    String key;
    String value;

    public static VarEntity Get(String key) {
      VarEntity entity = dao.FindById(key);
      if (entity == null) {
        throw new java.lang.AssertionError("Trying to access a missing var: " + key);
      }
      return entity;
    }

    public static void Set(String key, int value) {
      // Formats with the invariant culture so that the stored text does not depend on the server
      // locale.
      Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    public static void Set(String key, String value) {
      // Updates only rows whose key matches, so setting an absent key changes nothing and adds no
      // row.
      Dao.EntityManager().Query<VarEntity>().Where(r => Sql.Eq(r["key"], key)).Update(
          s => s["value"] = value);
    }

    public override String Id() {
      return key;
    }

    public String Key() {
      return key;
    }

    public String Value() {
      return value;
    }

    public sbyte AsByte() {
      return java.lang.JavaNumbers.ParseByte(value);
    }

    public int AsInt() {
      return java.lang.JavaNumbers.ParseInt(value);
    }

    public long AsLong() {
      return java.lang.JavaNumbers.ParseLong(value);
    }

    public String AsString() {
      return value;
    }

    public bool AsBoolean() {
      return java.lang.JavaNumbers.ParseBoolean(value);
    }

    public double AsDouble() {
      return java.lang.JavaNumbers.ParseDouble(value);
    }

    public float AsFloat() {
      return java.lang.JavaNumbers.ParseFloat(value);
    }
  }
}
